using ElneRa.Core.Events;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Core.Controls
{
    /// <summary>
    /// Interaction logic for ProjectItem.xaml
    /// </summary>
    public partial class ProjectItem : UserControl
    {
        /// <summary>
        /// Plain view; the code-behind only loads its XAML.
        /// </summary>
        public ProjectItem()
        {
            InitializeComponent();
        }
    }
}
