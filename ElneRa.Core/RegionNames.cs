namespace ElneRa.Core
{
    /// <summary>
    /// The shell's region hosts: Body for screens, PopUpWindow for the pop-up layer.
    /// </summary>
    public static class RegionNames
    {
        public const string Body = "Body";
        public const string PopUpWindow = "PopUpWindow";
    }
}
