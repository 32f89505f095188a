/*
 * Wraps a page number so that two instances with the same Num compare equal and hash alike; a
 * subclass instance never equals a PageNum.
 */
namespace PriviRel.Core.Models
{
    /// <summary>
    /// 页码
    /// </summary>
    public class PageNum
    {
        public int Num { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Num == ((PageNum)obj).Num;
        }

        public override int GetHashCode()
        {
            return Num.GetHashCode();
        }
    }
}
