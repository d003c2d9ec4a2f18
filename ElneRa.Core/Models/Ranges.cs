/*
 * Fixed lower and upper bounds for measurement and bolt settings, kept as paired Min and Max
 * constants.
 */
using ElneRa.Core.Annotations;
using Newtonsoft.Json;
using Prism.Mvvm;

namespace ElneRa.Core.Models
{
    public static class Ranges
    {
        public const double GateMin = 0;
        public const double GateMax = 10;

        public const double ThresholdMin = 2;
        public const double ThresholdMax = 20;

        public const double PolarityMin = -1;
        public const double PolarityMax = 1;

        public const double GainMin = 0;
        public const double GainMax = 110;

        /// <summary>
        /// Delay may go negative, down to -12.
        /// </summary>
        public const double DelayMin = -12;
        public const double DelayMax = 29000;

        public const double RangeMin = 7.671; // Microseconds (1/1 velocity)
        public const double RangeMax = 31000;

        public const double LengthMin = 100;
        public const double LengthMax = 36000;

        public const double FlangeMin = 50;
        public const double FlangeMax = 10000;

        /// <summary>
        /// Washer counts are whole numbers, so these two bounds are ints.
        /// </summary>
        public const int WashersMin = 0;
        public const int WashersMax = 5;

        public const double CombiMin = 1;
        public const double CombiMax = 10;

        /// <summary>
        /// DiffMin has no upper partner.
        /// </summary>
        public const double DiffMin = 0.01;
    }

}
