/*
 * Builds SM2 gauge data in memory and checks how Reading and Group parse it and compute from it.
 * WriteReading and WriteHeader lay out blocks, each followed by a CRC-32 from Crc32, and Bin joins
 * reading blocks into a BinaryFile. Measured sets a Reading's fields directly, so the length,
 * elongation, load, stress and strain formulas can be traced with round numbers.
 */
using System;
using System.IO;
using System.Text;
using ElneRa.Core.Models.SM2;
using Xunit;

namespace ElneRa.Tests
{
    public class Sm2Tests
    {
        /// <summary>
        /// The header block is a 4-byte setup word, 10 zero bytes, 11 floats and 2 uints: 4 + 10 +
        /// 44 + 8 = 66 bytes.
        /// </summary>
        private const int HeaderBlockSize = 66;
        private const int WaveBlockSize = 802;
        private const int SystemVelocityOffset = 46;

        [Fact]
        public void ReadingWithMatchingChecksumsIsValid()
        {
            // Both CRCs match, so the reading is kept, and TOF comes back as written, compared to
            // nine decimal places.
            var reading = new Reading(Bin(WriteReading(40e-6f)), 0, 1, 0);

            Assert.False(reading.isDeleted);
            Assert.Equal(40e-6, reading.TOF, 9);
        }

        [Fact]
        public void SetupWordGivesDisplayModeAndAlarm()
        {
            // Display mode 2 in bits 8-10, alarm 3 in bits 6-7.
            var reading = new Reading(Bin(WriteReading(40e-6f, setup: 0x02C0)), 0, 1, 0);

            // 0x02C0 >> 8 gives 2, and (0xC0 >> 6) & 3 gives 3.
            Assert.Equal((2, 3), (reading.displayMode, reading.alarmOn));
        }

        [Fact]
        public void ReadingWithBadHeaderChecksumIsDeletedAndTheNextStaysAligned()
        {
            // Each reading block is 66 + 4 + 802 + 4 = 876 bytes; the first block has its header
            // CRC off by one bit.
            var bin = Bin(WriteReading(40e-6f, badHeaderCrc: true), WriteReading(41e-6f));

            var damaged = new Reading(bin, 0, 2, 0);
            // Reading the second block still yields 41 µs, so the bad CRC in the first block does
            // not shift where the second is found.
            var next = new Reading(bin, 0, 2, 1);

            Assert.True(damaged.isDeleted);
            Assert.False(next.isDeleted);
            Assert.Equal(41e-6, next.TOF, 9);
        }

        [Fact]
        public void ReadingWithBadWaveChecksumIsDeleted()
        {
            var reading = new Reading(Bin(WriteReading(40e-6f, badWaveCrc: true)), 0, 1, 0);

            Assert.True(reading.isDeleted);
        }

        [Fact]
        public void LengthIsHalfTheSoundPathAtTheTemperatureCorrectedVelocity()
        {
            // 5900 m/s less 0.5 m/s per degree over 20 °C gives 5895 m/s at 30 °C.
            var reading = Measured(40e-6, 30);

            // 40 µs × 5895 m/s = 0.2358 m of sound path, and half of that is 117.9 mm.
            Assert.Equal("117.900 mm", reading.GetValue(1));
            Assert.Equal("40.000 µs", reading.GetValue(0));
        }

        [Fact]
        public void ElongationIsTheChangeSinceTheReferenceOverTheStressFactor()
        {
            // 0.3 mm more acoustic length, divided by 1 + Sf = 3.
            var reading = Measured(40e-6 + 0.6e-3 / 5900, 20, Measured(40e-6, 20));

            // The extra time of 0.6e-3 / 5900 s at 5900 m/s is 0.6 mm of path. That is 0.3 mm of
            // length at 20 °C, where no temperature correction applies, and 0.3 / 3 = 0.1 mm.
            Assert.Equal("0.100 mm", reading.GetValue(1));
        }

        [Fact]
        public void LoadStressAndStrainFollowFromTheElongation()
        {
            var reading = Measured(40e-6 + 0.6e-3 / 5900, 20, Measured(40e-6, 20));

            // An elongation of 1e-4 m × Lf 1e9 N/m gives 1e5 N, which is 100 kN. Over A = 1e-4 m²
            // that is 1e9 Pa, or 1000 MPa. Over Lg = 0.1 m it is a strain of 1e-3, or 1000 µε.
            Assert.Equal("100.00 kN", reading.GetValue(2));
            Assert.Equal("1000.0 MPa", reading.GetValue(3));
            Assert.Equal("1000 µε", reading.GetValue(4));
        }

        [Fact]
        public void GroupRefusesAStreamThatIsNotSm2()
        {
            // Starts with the zip local-file signature instead of the "SM2\0" magic that
            // WriteHeader writes.
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("PK\u0003\u0004 some zip archive, not a log"));

            Assert.Throws<InvalidDataException>(() => new Group(stream));
        }

        [Fact]
        public void GroupRefusesADamagedHeader()
        {
            byte[] header = WriteHeader("Flange A", 3, 2, 6);
            // Flips one bit inside the 32-byte name field (bytes 8 to 39), so the stored CRC no
            // longer matches the header.
            header[10] ^= 0x20;

            Assert.Throws<InvalidDataException>(() => new Group(new MemoryStream(header)));
        }

        [Fact]
        public void GroupReadsNameAndGridFromTheHeader()
        {
            var group = new Group(new MemoryStream(WriteHeader("Flange A", 3, 2, 6)));

            Assert.Equal("Flange A", group.nameLog);
            Assert.Equal(3, group.numCols);
            Assert.Equal(2, group.startRow);
        }

        // A steel bolt reading: Sf 2, Lf 1e9 N/m, A 1e-4 m^2, Lg 0.1 m.
        private static Reading Measured(double tof, double temperature, Reading reference = null)
        {
            // The object initializer sets fields directly and no binary block is parsed. A null
            // lref means the reading has no reference.
            return new Reading
            {
                isDeleted = false,
                lref = reference,
                TOF = tof,
                temperature = temperature,
                V = 5900,
                Tc = -0.5,
                Sf = 2,
                Lf = 1e9,
                A = 1e-4,
                Lg = 0.1
            };
        }

        private static BinaryFile Bin(params byte[][] parts)
        {
            var data = new MemoryStream();
            foreach (var part in parts)
            {
                data.Write(part);
            }
            // MemoryStream.Write leaves Position at the end, so the stream is rewound before
            // BinaryFile reads it.
            data.Position = 0;
            return new BinaryFile(data);
        }

        private static byte[] WriteHeader(string name, int numCols, int startRow, int numReadings)
        {
            var block = new MemoryStream();
            var writer = new BinaryWriter(block);
            // The layout is a 4-byte magic, int version 1, a 32-byte zero-padded ASCII name, three
            // ints, then a CRC-32 over the 52 bytes before it. A name longer than 32 bytes would
            // make CopyTo throw.
            writer.Write(Encoding.ASCII.GetBytes("SM2\0"));
            writer.Write(1);
            var nameField = new byte[32];
            Encoding.ASCII.GetBytes(name).CopyTo(nameField, 0);
            writer.Write(nameField);
            writer.Write(numCols);
            writer.Write(startRow);
            writer.Write(numReadings);
            writer.Write(Crc32(block.ToArray()));
            return block.ToArray();
        }

        // Only the header block's values matter here; the wave block is zero but for the system
        // velocity, which the gauge keeps equal to V.
        private static byte[] WriteReading(float tof, bool badHeaderCrc = false, bool badWaveCrc = false, uint setup = 0)
        {
            var header = new MemoryStream();
            var writer = new BinaryWriter(header);
            writer.Write(setup);
            writer.Write(new byte[10]);
            foreach (float value in new[] { tof, 20f, 0f, 0f, 5900f, 0f, 0f, 0f, 0f, 0f, 0f })
            {
                writer.Write(value);
            }
            // These two uints complete the 66-byte block that the assert below checks.
            writer.Write(2460000u);
            writer.Write(3600u);
            Assert.Equal(HeaderBlockSize, header.Length);

            var wave = new byte[WaveBlockSize];
            // Only the system velocity is nonzero, written at offset 46 of the 802-byte wave
            // block.
            BitConverter.TryWriteBytes(wave.AsSpan(SystemVelocityOffset), 5900f);

            var reading = new MemoryStream();
            reading.Write(header.ToArray());
            // XOR with 1 flips the lowest CRC bit when a bad checksum is requested, leaving the
            // data itself unchanged.
            reading.Write(BitConverter.GetBytes(Crc32(header.ToArray()) ^ (badHeaderCrc ? 1u : 0u)));
            reading.Write(wave);
            reading.Write(BitConverter.GetBytes(Crc32(wave) ^ (badWaveCrc ? 1u : 0u)));
            return reading.ToArray();
        }

        private static uint Crc32(byte[] data)
        {
            // Bitwise CRC-32: the initial value is all ones, the reflected polynomial 0xEDB88320
            // is applied least significant bit first, and the result is inverted.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
