// Stand-in for NortaRix's USB licence dongle API: no dongle is ever attached.
using System;

namespace NortaRix
{
    public struct DONGLE_INFO
    {
        public string HIDString()
        {
            return "";
        }

        public string PIDString()
        {
            return "";
        }
    }

    public class Dongle : IDisposable
    {
        private readonly int index;

        public Dongle(int index)
        {
            this.index = index;
        }

        public static DONGLE_INFO EnumDog(ref long count)
        {
            count = 0;
            return new DONGLE_INFO();
        }

        public void Open()
        {
            throw new InvalidOperationException($"No dongle {index} is attached");
        }

        public byte[] ReadFile(int fileId, int offset)
        {
            throw new InvalidOperationException("The dongle is not open");
        }

        public byte[] RSAPriDecode(byte[] data, int fileId, int offset)
        {
            throw new InvalidOperationException("The dongle is not open");
        }

        public void Dispose()
        {
        }
    }
}
