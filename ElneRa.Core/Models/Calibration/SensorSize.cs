/*
 * Sensor sizes with fixed numeric values and fractional-inch display text.
 */
namespace ElneRa.Core.Models.Calibration {
    using System.ComponentModel;
    
    public enum SensorSize {
        
        [Description("Sensor Size")]
        NotSelected = 0,
        
        [Description("⅛”")]
        OneEighth = 1,
        
        [Description("¼”")]
        OneQuarter = 2,
        
        [Description("⅜”")]
        ThreeEighths = 3,
        
        [Description("½”")]
        OneHalf = 4,
        
        [Description("¾”")]
        ThreeFourths = 5,
    }
}
