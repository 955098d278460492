// Stand-in for DamienG.Security.Cryptography.Crc32 (Damien Guard's CRC-32 class): the standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320).
namespace DamienG.Security.Cryptography
{
    /// <summary>
    /// Only the static Compute overloads exist here. The library's Crc32 also derives from
    /// HashAlgorithm so it can be used as an instance hash, which this class cannot do.
    /// </summary>
    public sealed class Crc32
    {
        public const uint DefaultPolynomial = 0xedb88320u;
        public const uint DefaultSeed = 0xffffffffu;

        private static uint[] s_defaultTable;

        public static uint Compute(byte[] buffer)
        {
            return Compute(DefaultSeed, buffer);
        }

        public static uint Compute(uint seed, byte[] buffer)
        {
            return Compute(DefaultPolynomial, seed, buffer);
        }

        public static uint Compute(uint polynomial, uint seed, byte[] buffer)
        {
            uint[] table = InitializeTable(polynomial);
            uint crc = seed;
            for (int i = 0; i < buffer.Length; i++)
            {
                crc = (crc >> 8) ^ table[(buffer[i] ^ crc) & 0xff];
            }
            return ~crc;
        }

        private static uint[] InitializeTable(uint polynomial)
        {
            if (polynomial == DefaultPolynomial && s_defaultTable != null)
            {
                return s_defaultTable;
            }
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint entry = i;
                for (int j = 0; j < 8; j++)
                {
                    entry = (entry & 1) == 1 ? (entry >> 1) ^ polynomial : entry >> 1;
                }
                table[i] = entry;
            }
            if (polynomial == DefaultPolynomial)
            {
                s_defaultTable = table;
            }
            return table;
        }
    }
}
