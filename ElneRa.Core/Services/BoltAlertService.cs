using System.Collections.Generic;
using System.Linq;
using ElneRa.Core.Models;
using MathNet.Numerics.Statistics;

namespace ElneRa.Core.Services
{
    /// <summary>
    /// Judges a bolt group from each bolt's last reading after its reference. That reading is
    /// taken in delta mode, so its length is the elongation, and the force is elongation times
    /// spring constant, as the capture screen shows it.
    /// </summary>
    public class BoltAlertService : IBoltAlertService
    {
        // EN 1990 Annex D, table D1: k(n) for the 5 % fractile with the variation unknown. Fewer
        // than three samples have no factor; between entries the smaller n's (larger) k is used.
        private static readonly (int Samples, double Factor)[] FractileFactors =
        {
            (3, 3.37), (4, 2.63), (5, 2.33), (6, 2.18), (8, 2.00), (10, 1.92), (20, 1.76), (30, 1.73)
        };

        public BoltTensionResult AnalyseBoltTension(float maxPretensionForce, float minPretensionForce, float minCharacteristicPretensionForce, float springConstant, IReadOnlyCollection<Bolt> bolts)
        {
            var result = new BoltTensionResult();
            var forces = new List<double>();
            foreach (var bolt in bolts.Where(b => b.Measurements.Any()))
            {
                // The bolt's own spring constant wins over the group's, as in the capture screen.
                double c = bolt.SpringConstantParsed > 0.0 ? bolt.SpringConstantParsed : springConstant;
                if (c > 0.0)
                {
                    forces.Add(bolt.LastMeasurement.Length * c);
                }
            }

            // Like the capture screen, the limits apply only when both are set; at the maximum is
            // above it.
            if (maxPretensionForce > 0f && minPretensionForce > 0f)
            {
                result.BoltAboveMax = forces.Count(f => f >= maxPretensionForce);
                result.BoltBelowMin = forces.Count(f => f < minPretensionForce);
            }

            result.NotEnoughSamples = forces.Count < FractileFactors[0].Samples;
            if (forces.Any())
            {
                result.Average = forces.Mean();
                result.StdDev = forces.Count > 1 ? forces.StandardDeviation() : 0;
            }

            if (!result.NotEnoughSamples)
            {
                double k = FractileFactors.Last(f => f.Samples <= forces.Count).Factor;
                result.CharPretension = result.Average - k * result.StdDev;
            }

            // Without a required minimum there is nothing to fail; with one, too few samples
            // cannot show it is met.
            result.CharPretensionIsOk = minCharacteristicPretensionForce <= 0f
                || (!result.NotEnoughSamples && result.CharPretension >= minCharacteristicPretensionForce);
            return result;
        }
    }
}
