// Replacement for BestHTTP.Decompression.Crc.CRC32: the standard CRC-32 (IEEE 802.3, reflected 0xEDB88320).
namespace BestHTTP.Decompression.Crc
{
    public class CRC32
    {
        static readonly uint[] table = BuildTable();
        uint register = 0xFFFFFFFFu;
        public long TotalBytesRead { get; private set; }

        /// <summary>The CRC of all bytes slurped so far.</summary>
        public int Crc32Result => unchecked((int)~register);

        static uint[] BuildTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var c = i;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        public void SlurpBlock(byte[] block, int offset, int count)
        {
            for (var i = 0; i < count; i++) register = table[(register ^ block[offset + i]) & 0xFF] ^ (register >> 8);
            TotalBytesRead += count;
        }
    }
}
