/*
 * Computes a configurable CRC whose width must lie between 8 and 32 bits, since bytes enter at bit
 * width - 8 and the register is a uint. The register starts at the seed and accumulates across
 * ProcessByte and ProcessBlock calls. GetCrc reads it without changing it, and nothing resets it,
 * so each message needs a new instance. Bytes go either through a bit-by-bit path or through a
 * 256-entry table built when useTable is set, and both paths leave the register in unreflected
 * form.
 */
using System;

namespace DordaVio {
    /// <summary>
    /// Parameterisabl CRC calculator that can be used for most CRC algorithms
    /// </summary>
    [CLSCompliant(false)]
    public class CyclicRedundancyCheck {
        private readonly int m_widthBits;
        private readonly uint m_poly;
        private readonly uint m_seed;
        private readonly bool m_reflectInputBytes;
        private readonly bool m_reflectOutputCrc;
        private readonly uint m_xOrOutput;

        private uint[] m_table;
        private uint m_register;

        #region Factory Methods

        public static CyclicRedundancyCheck CreateForChecksum() {
            // These are the parameters of the common reflected CRC-32, computed without a table.
            return new CyclicRedundancyCheck(32, 0x04C11DB7, 0xFFFFFFFF, true, true, 0xFFFFFFFF, false);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CyclicRedundancyCheck(int width, uint poly, uint seed, bool reflectInputBytes, bool reflectOutputCrc, uint xOrOutput, bool useTable) {
            m_widthBits = width;
            m_poly = poly;
            m_seed = seed;
            m_reflectInputBytes = reflectInputBytes;
            m_reflectOutputCrc = reflectOutputCrc;
            m_xOrOutput = xOrOutput;
            m_register = m_seed;

            if (useTable) {
                InitialiseTable();
            }
        }

        #endregion

        #region Instance Methods

        public void ProcessByte(byte value) {
            if (m_table != null) {
                TableProcessByte(value);
            } else {
                SimpleProcessByte(value);
            }
        }

        public void ProcessBlock(byte[] value) {
            if (m_table != null) {
                TableProcessBlock(value);
            } else {
                SimpleProcessBlock(value);
            }
        }

        /// <summary>
        /// The register is not changed, so calling this between blocks gives a running CRC, and
        /// further bytes continue from the same state.
        /// </summary>
        public uint GetCrc() {
            uint ret;

            if (m_reflectOutputCrc) {
                ret = m_xOrOutput ^ Reflect(m_register, m_widthBits);
            } else {
                ret = m_xOrOutput ^ m_register;
            }

            return ret;
        }

        /// <summary>
        /// A fresh instance per call, so no register state carries over between calls.
        /// </summary>
        public static uint Checksum(byte[] data) {
            CyclicRedundancyCheck checksum = CyclicRedundancyCheck.CreateForChecksum();
            checksum.ProcessBlock(data);
            return checksum.GetCrc();
        }
        #endregion

        #region Implementation Methods

        private void SimpleProcessByte(byte value) {
            uint currentByte = value;
            // Top bit of the register, 0x8000 for width 16. When it is set before a shift, the
            // polynomial is applied.
            uint bitMask = Bitmask(m_widthBits - 1);

            if (m_reflectInputBytes) {
                currentByte = Reflect(currentByte, 8);
            }

            // Xors the byte into the register's top eight bits: at width 16, byte 0xAB goes in as
            // 0xAB00.
            m_register ^= currentByte << (m_widthBits - 8);

            for (int bit = 0; bit < 8; bit++) {
                if ((m_register & bitMask) != 0) {
                    m_register = (m_register << 1) ^ m_poly;
                } else {
                    m_register <<= 1;
                }

                // Drops the bit shifted out past the width; at width 32 the uint shift already
                // drops it.
                m_register &= WidthMask(m_widthBits);
            }
        }

        private void TableProcessByte(byte value) {
            uint currentByte = value;

            if (m_reflectInputBytes) {
                // Fetch register value
                uint r1 = Reflect(m_register & WidthMask(m_widthBits), m_widthBits);
                uint r2 = m_table[(r1 ^ currentByte) & 0xFF];
                uint r3 = r1 >>8;
                uint r4 = r2 ^ r3;
                m_register = Reflect(r4, m_widthBits);
            } else {
                uint r1 = m_register & WidthMask(m_widthBits);
                // & binds tighter than ^, so the index is the register's top byte xor the input
                // byte. Because r1 is masked to the width, the index stays below 256.
                uint r2 = m_table[(r1 >> (m_widthBits - 8)) ^ currentByte & 0xFF];

                uint r3 = (r1 << 8) & WidthMask(m_widthBits);
                uint r4 = r2 ^ r3;
                m_register = r4;
            }
        }

        private void SimpleProcessBlock(byte[] value) {
            foreach (byte b in value) {
                SimpleProcessByte(b);
            }
        }

        private void TableProcessBlock(byte[] value) {
            if (m_reflectInputBytes) {
                // Reflects once before and once after the loop instead of per byte, which gives
                // the register the same value as repeated TableProcessByte calls.
                uint r1 = Reflect(m_register & WidthMask(m_widthBits), m_widthBits);

                foreach (byte b in value) {
                    uint r2 = m_table[(r1 ^ b) & 0xFF];
                    uint r3 = r1 >> 8;
                    r1 = r2 ^ r3;
                }

                m_register = Reflect(r1, m_widthBits);
            } else {
                uint r1 = m_register & WidthMask(m_widthBits);

                foreach (byte b in value) {
                    uint r2 = m_table[(r1 >> (m_widthBits - 8)) ^ b & 0xFF];
                    uint r3 = (r1 << 8) & WidthMask(m_widthBits);
                    r1 = r2 ^ r3;
                }

                m_register = r1;
            }
        }

        private void InitialiseTable() {
            m_table = new uint[256];
            uint currentByte;
            int bit;
            uint bitMask = Bitmask(m_widthBits - 1);

            for(uint i = 0; i < 256; i++) {

                if (m_reflectInputBytes) {
                    currentByte = Reflect(i, 8);
                } else {
                    currentByte = i;
                }

                // Each entry is the effect of eight shift steps on its index byte placed in the
                // top eight bits. With reflected input, both the index and the entry are
                // reflected.
                uint data = currentByte << (m_widthBits - 8);

                for (bit = 0; bit < 8; bit++) {
                    if ((data & bitMask) != 0) {
                        data = (data << 1) ^ m_poly;
                    } else {
                        data <<= 1;
                    }
                }

                if (m_reflectInputBytes) {
                    data = Reflect(data, m_widthBits);
                }

                m_table[i] = data & WidthMask(m_widthBits);
            }
        }

        /// <summary>
        /// Reverses the low numBits bits and keeps any higher bits: Reflect(0x01, 8) is 0x80 and
        /// Reflect(0x3, 4) is 0xC.
        /// </summary>
        private static uint Reflect(uint value, int numBits) {
            uint tempValue = value;

            for (int bit = 0; bit < numBits; bit++) {
                if ((tempValue & 1 << bit) != 0) {
                    value |= (uint)(1 << (numBits - bit - 1));
                } else {
                    value &= ~(uint)(1 << (numBits - bit - 1));
                }
            }

            return value;
        }

        private static uint WidthMask(int width) {
            // Builds width one-bits without ever shifting by 32, which C# would treat as a shift
            // by 0: for width 16, 0x8000 - 1 = 0x7FFF, shifted left to 0xFFFE, or 1 gives 0xFFFF.
            return ((1u << (width - 1)) - 1u << 1) | 1u;
        }

        private static uint Bitmask(int bit) {
            return (uint)1 << bit;
        }
        #endregion
    }
}
