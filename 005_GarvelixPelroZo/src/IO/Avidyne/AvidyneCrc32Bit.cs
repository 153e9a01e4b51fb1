namespace Garvelix.PelroZo.IO.Avidyne
{
    /// <summary>
    /// The CRC-32 that closes an Avidyne route file: the IEEE 802.3 CRC (reflected polynomial
    /// 0xEDB88320, starting from 0xFFFFFFFF, inverted at the end), fed in pieces through Add.
    /// </summary>
    internal class AvidyneCrc32Bit
    {
        private static readonly uint[] table = CreateTable();

        private uint crc = 0xFFFFFFFF;

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                result[n] = c;
            }
            return result;
        }

        public void Add(byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
        }

        public uint Value
        {
            get { return crc ^ 0xFFFFFFFF; }
        }
    }
}
