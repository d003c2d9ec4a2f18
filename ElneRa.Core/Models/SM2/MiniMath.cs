using System.Globalization;

namespace ElneRa.Core.Models.SM2
{
    /// <summary>
    /// Bolt quantities from SM2 readings. A reading stores SI values (seconds, metres, m/s); the
    /// results are in display units: microseconds, millimetres, kilonewtons, megapascals, and
    /// strain as a plain ratio. Without a reference (lref null) time and length are absolute;
    /// with one they are the change since the reference.
    /// </summary>
    public static class MiniMath
    {
        // Temperature at which a reading's velocity V holds; Tc moves it by m/s per degree.
        private const double VelocityTemperature = 20.0;

        public static double GetTime(Reading lref, Reading r)
        {
            double seconds = lref == null
                ? r.TOF - r.sysZeroOffset
                : r.TOF - lref.TOF;
            return seconds * 1e6;
        }

        public static double GetLength(Reading lref, Reading r)
        {
            double metres = lref == null ? AcousticLength(r) : Elongation(lref, r);
            return metres * 1000.0;
        }

        /// <summary>
        /// Lf is the load per metre of elongation [N/m].
        /// </summary>
        public static double GetLoad(Reading lref, Reading r)
        {
            return r.Lf * Elongation(lref, r) / 1000.0;
        }

        /// <summary>
        /// Load over the loaded area A [m^2]; 0 when the reading has no area.
        /// </summary>
        public static double GetStress(Reading lref, Reading r)
        {
            if (r.A <= 0)
            {
                return 0.0;
            }

            return r.Lf * Elongation(lref, r) / r.A / 1e6;
        }

        /// <summary>
        /// Elongation over the gauge length Lg, or over the zero-load length Lo when Lg is unset.
        /// </summary>
        public static double GetStrain(Reading lref, Reading r)
        {
            double gauge = r.Lg > 0 ? r.Lg : r.Lo;
            if (gauge <= 0)
            {
                return 0.0;
            }

            return Elongation(lref, r) / gauge;
        }

        public static string FormatTime(double microseconds)
        {
            return microseconds.ToString("F3", CultureInfo.InvariantCulture) + " µs";
        }

        public static string FormatLength(double millimetres)
        {
            return millimetres.ToString("F3", CultureInfo.InvariantCulture) + " mm";
        }

        public static string FormatLoad(double kilonewtons)
        {
            return kilonewtons.ToString("F2", CultureInfo.InvariantCulture) + " kN";
        }

        public static string FormatStress(double megapascals)
        {
            return megapascals.ToString("F1", CultureInfo.InvariantCulture) + " MPa";
        }

        public static string FormatStrain(double strain)
        {
            return (strain * 1e6).ToString("F0", CultureInfo.InvariantCulture) + " µε";
        }

        /// <summary>
        /// The distance sound covers out and back in the given time at the reading's corrected
        /// velocity, in millimetres.
        /// </summary>
        internal static double TimeToLength(Reading r, double seconds)
        {
            return Velocity(r) * seconds / 2.0 * 1000.0;
        }

        private static double Velocity(Reading r)
        {
            return r.V + r.Tc * (r.temperature - VelocityTemperature);
        }

        // Half the distance sound travels in the zero-corrected time of flight [m].
        private static double AcousticLength(Reading r)
        {
            return Velocity(r) * (r.TOF - r.sysZeroOffset) / 2.0;
        }

        // Sound slows under stress, so the acoustic elongation overstates the real one; the stress
        // factor Sf scales it back (Sf 0 leaves it as measured) [m].
        private static double Elongation(Reading lref, Reading r)
        {
            return (AcousticLength(r) - AcousticLength(lref)) / (1.0 + r.Sf);
        }
    }
}
