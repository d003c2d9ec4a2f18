namespace ElneRa.Core.Icons
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;


    /// <summary>
    /// CalibrationTimeIcon
    /// </summary>
    public partial class CalibrationTimeIcon : UserControl, IComponentConnector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationTimeIcon"/> class.
        /// </summary>
        public CalibrationTimeIcon()
        {
            // Loads the canvas of paths from the XAML; without this call the icon draws nothing.
            this.InitializeComponent();
        }
    }
}
