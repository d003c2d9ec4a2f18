namespace ElneRa.Core.Hardware.Max2
{
    /// <summary>
    /// Implicit values give IN = 0, IN_HR = 1, MM = 2 and MM_HR = 3; reordering the members changes
    /// them.
    /// </summary>
    public enum Max2Unit
    {
        /// <summary>inches</summary>
        IN,
        /// <summary>inches (1/64)</summary>
        IN_HR,
        /// <summary>millimeters</summary>
        MM,
        /// <summary>millimeters (0.1mm)</summary>
        MM_HR,
    }
}
