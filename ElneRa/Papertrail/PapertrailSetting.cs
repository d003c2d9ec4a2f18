namespace ElneRa.Papertrail
{
    /// <summary>
    /// Where the Papertrail log lines go.
    /// </summary>
    public class PapertrailSetting
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
