/*
 * Abstract generic base for event payloads: a typed event kind plus one int, double, long, string
 * and bool slot.
 */
namespace PriviRel.Core
{
    public abstract class BaseEventMessage<T>
    {
        public T type { get; set; }
        public int i1 { get; set; }
        public double d1 { get; set; }
        public long l1 { get; set; }
        public string s1 { get; set; }
        public bool b1 { get; set; }
    }
}
