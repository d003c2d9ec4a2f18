/*
 * A WPF user control whose constructor just loads the visual content defined in its XAML.
 */
using ElneRa.Core.Models.SM2;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Core.Icons
{
    public partial class BoltGuide : System.Windows.Controls.UserControl
    {


        
        public BoltGuide()
        {
            
            // Loads the markup; named XAML elements stay null until this call runs.
            this.InitializeComponent();
        }
}
}
