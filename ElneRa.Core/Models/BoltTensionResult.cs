/*
 * Plain data holder for two computed doubles, a characteristic value with its pass flag, two bolt
 * counts and a flag for too few samples; the constructor starts every field at zero or false.
 */
namespace ElneRa.Core.Models
{
    public class BoltTensionResult
    {
        public BoltTensionResult()
        {
            Average = 0;
            StdDev = 0;
            CharPretension = 0;
            BoltBelowMin = 0;
            BoltAboveMax = 0;
            CharPretensionIsOk = false;
            NotEnoughSamples = false;
        }

        public double Average { get; set; }
        public double StdDev { get; set; }
        public double CharPretension { get; set; }
        public int BoltBelowMin { get; set; }
        public int BoltAboveMax { get; set; }
        public bool CharPretensionIsOk { get; set; }
        public bool NotEnoughSamples { get; set; }
    }
}
