using System;
using System.IO;
using System.Text;

namespace ElneRa.Core.Models.SM2
{
    /// <summary>
    /// Little-endian reader for the gauge's SM2 files. The gauge's C types are all 32 bits wide
    /// except char: uint, int and long each take four bytes. Every read feeds a running CRC-32
    /// (IEEE 802.3: reflected polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF),
    /// which verifyCrcLE compares with the checksum stored after a block.
    /// </summary>
    public class BinaryFile
    {
        private static readonly uint[] CrcTable = BuildCrcTable();

        private readonly Stream _stream;
        private readonly byte[] _buffer = new byte[4];
        private uint _crc;
        private long _offset;

        public BinaryFile(Stream stream)
        {
            this._stream = stream;
            this.clearCRC();
        }

        public int UintLE => (int)this.ReadUInt32(true);

        public int Uchar => this.Read(1, true)[0];

        public int Char => (sbyte)this.Read(1, true)[0];

        public double FloatLE => BitConverter.Int32BitsToSingle((int)this.ReadUInt32(true));

        public long UlongLE => this.ReadUInt32(true);

        public int IntLE => (int)this.ReadUInt32(true);

        public long LongLE => (int)this.ReadUInt32(true);

        /// <summary>
        /// A fixed-width text field: the text ends at the first NUL, the rest is padding.
        /// </summary>
        public string FixedString(int length)
        {
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[i] = (byte)this.Uchar;
            }

            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.Latin1.GetString(bytes, 0, end < 0 ? length : end).Trim();
        }

        public void clearCRC()
        {
            this._crc = 0xFFFFFFFF;
        }

        /// <summary>
        /// Reads the stored checksum, which does not feed the CRC itself, and compares it with the
        /// CRC of everything read since clearCRC.
        /// </summary>
        public bool verifyCrcLE(string location)
        {
            uint computed = ~this._crc;
            uint stored = this.ReadUInt32(false);
            if (stored == computed)
            {
                return true;
            }

            Logger.Log($"SM2 checksum mismatch in {location ?? "reading"} after {this._offset} bytes: stored {stored:X8}, computed {computed:X8}");
            return false;
        }

        private uint ReadUInt32(bool feedCrc)
        {
            byte[] b = this.Read(4, feedCrc);
            return (uint)(b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24);
        }

        private byte[] Read(int count, bool feedCrc)
        {
            this._stream.ReadExactly(this._buffer, 0, count);
            this._offset += count;
            if (feedCrc)
            {
                for (int i = 0; i < count; i++)
                {
                    this._crc = CrcTable[(this._crc ^ this._buffer[i]) & 0xFF] ^ (this._crc >> 8);
                }
            }

            return this._buffer;
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }

            return table;
        }
    }
}
