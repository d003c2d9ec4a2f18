namespace ElneRa.Core.Models.Calibration {
    using System.ComponentModel;
    
    public enum SensorSize {
        
        /// <summary>
        /// Zero means no size is chosen; its text doubles as the placeholder label.
        /// </summary>
        [Description("Sensor Size")]
        NotSelected = 0,
        
        [Description("⅛”")]
        OneEights = 1,
        
        [Description("¼”")]
        OneQuarter = 2,
        
        [Description("⅜”")]
        ThreeEights = 3,
        
        [Description("½”")]
        OneHalf = 4,
        
        [Description("¾”")]
        TreeFourth = 5,
    }
}
