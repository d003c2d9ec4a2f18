namespace ElneRa.Core.Icons
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    /// <summary>
    /// DokumentRodEditIcon.
    /// </summary>
    public partial class DokumentRodEditIcon : UserControl, IComponentConnector
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DokumentRodEditIcon"/> class.
        /// </summary>
        public DokumentRodEditIcon()
        {
            // Builds the path canvas from the XAML; skipping this call leaves the icon empty on
            // screen.
            this.InitializeComponent();
        }
        #endregion
    }
}
