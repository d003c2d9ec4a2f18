using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ElneRa.Core.Models.SM2
{
    /// <summary>
    /// One SM2 log file from the gauge: a grid of readings, numCols to a row, one row per bolt.
    /// Header, checked by its own CRC: "SM2" padded with NUL to 4 bytes, version (uint), log name
    /// (32 bytes, NUL-padded), numCols, startRow and the reading count (uint each). The readings
    /// follow row by row in Reading's layout.
    /// </summary>
    public class Group : INavigationPayload
    {
        private const int Version = 1;
        private const int NameLength = 32;

        // Time of flight the gauge stores for an obstructed reading.
        internal const double ObstructionTof = -10000;

        // Julian day number 2400001 is 17 November 1858.
        private const long EpochJulianDay = 2400001;
        private static readonly DateTime Epoch = new DateTime(1858, 11, 17);

        private readonly byte[] _readings;
        private readonly int _numReadings;

        public string nameLog;
        public string tempFileLocation;
        public int numCols;
        public int startRow;

        /// <summary>
        /// Reads the header and keeps the readings in memory, so Parse can run any number of times.
        /// Throws InvalidDataException for a file that is not a valid SM2 log.
        /// </summary>
        public Group(Stream stream)
        {
            var bin = new BinaryFile(stream);
            if (bin.FixedString(4) != "SM2")
            {
                throw new InvalidDataException("Not an SM2 file");
            }

            int version = bin.UintLE;
            if (version != Version)
            {
                throw new InvalidDataException($"SM2 version {version} is not supported");
            }

            this.nameLog = bin.FixedString(NameLength);
            this.numCols = bin.UintLE;
            this.startRow = bin.UintLE;
            this._numReadings = bin.UintLE;
            if (!bin.verifyCrcLE("SM2 header"))
            {
                throw new InvalidDataException("The SM2 header is damaged");
            }

            if (this.numCols < 1 || this.startRow < 0 || this._numReadings < 0)
            {
                throw new InvalidDataException("The SM2 grid size is invalid");
            }

            using (var rest = new MemoryStream())
            {
                stream.CopyTo(rest);
                this._readings = rest.ToArray();
            }
        }

        /// <summary>
        /// One bolt per grid row that holds a valid reading. Deleted and obstructed readings are
        /// skipped; the row's first valid reading is the reference (absolute length) and each later
        /// one an elongation relative to it. Bolts are numbered by row, counting from 1.
        /// </summary>
        public IEnumerable<Bolt> Parse(Guid groupId, Guid projectId)
        {
            var bolts = new List<Bolt>();
            var bin = new BinaryFile(new MemoryStream(this._readings));
            Bolt bolt = null;
            Reading reference = null;
            int elongationIndex = 0;

            for (int index = 0; index < this._numReadings; index++)
            {
                Reading reading;
                try
                {
                    reading = new Reading(bin, this, index);
                }
                catch (EndOfStreamException)
                {
                    Logger.Log($"SM2 file {this.nameLog} ends after {index} of {this._numReadings} readings");
                    break;
                }

                // A new row is a new bolt.
                if (index % this.numCols == 0)
                {
                    reference = null;
                }

                if (reading.isDeleted || reading.TOF == ObstructionTof)
                {
                    continue;
                }

                if (reference == null)
                {
                    reference = reading;
                    elongationIndex = 0;
                    bolt = new Bolt(groupId)
                    {
                        Id = Guid.NewGuid(),
                        ProjectReference = projectId,
                        BoltNumber = reading.oldRow + 1,
                        ApxLength = MiniMath.GetLength(null, reading),
                        Gain = GainOf(reading),
                        Delay = MiniMath.TimeToLength(reading, reading.delay),
                        Range = MiniMath.TimeToLength(reading, reading.b_DepthWidth)
                    };
                    bolts.Add(bolt);
                }
                else
                {
                    reading.lref = reference;
                }

                bolt.Elongations.Add(ToElongation(elongationIndex++, reading));
            }

            return bolts;
        }

        // The 250 wave samples span the display window, which starts at delay and is b_DepthWidth
        // wide (both times [s]); the program keeps both as lengths.
        private static Elongation ToElongation(int index, Reading reading)
        {
            byte[] wave = reading.maxWaveData.Select(v => (byte)v).ToArray();
            return new Elongation(
                index,
                MiniMath.GetLength(reading.lref, reading),
                0.0,
                wave,
                GainOf(reading),
                MiniMath.TimeToLength(reading, reading.delay),
                MiniMath.TimeToLength(reading, reading.b_DepthWidth),
                reading.temperature,
                null)
            {
                Sm2DateString = SavedAt(reading)
            };
        }

        // The gain slot holds whole dB, but some readings store a float in the same four bytes;
        // a value outside the gauge's 0..110 dB is taken as those float bits.
        private static double GainOf(Reading reading)
        {
            return reading.gain >= Ranges.GainMin && reading.gain <= Ranges.GainMax
                ? reading.gain
                : BitConverter.Int32BitsToSingle(reading.gain);
        }

        // saveDate is a Julian day number and saveTime the seconds since midnight.
        private static string SavedAt(Reading reading)
        {
            long days = reading.saveDate - EpochJulianDay;
            if (days < 0 || days >= (DateTime.MaxValue.Date - Epoch).Days)
            {
                return null;
            }

            DateTime saved = Epoch.AddDays(days);
            if (reading.saveTime >= 0 && reading.saveTime < 86400)
            {
                saved = saved.AddSeconds(reading.saveTime);
            }

            return saved.ToString("MM.dd.yy HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
