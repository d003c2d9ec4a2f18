namespace ElneRa.Regions
{
    /// <summary>
    ///     A class for a dependent view.
    /// </summary>
    public class DependentViewInfo
    {
        /// <summary>
        ///     Gets or sets the dependent view.
        /// </summary>
        /// <value>
        ///     The view.
        /// </value>
        public object View { get; set; }

        /// <summary>
        ///     Gets or sets the region.
        /// </summary>
        /// <value>
        ///     The region.
        /// </value>
        public string Region { get; set; }
    }
}
