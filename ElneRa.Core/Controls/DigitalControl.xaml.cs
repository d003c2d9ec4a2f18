/*
 * A WPF decorator whose look comes from its XAML markup, which InitializeComponent loads in the
 * constructor. It exposes a boolean Value and two brushes, OnColor and OffColor, as dependency
 * properties so that markup, styles and bindings can drive them.
 */
namespace ElneRa.Core.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public partial class DigitalControl : Decorator, IComponentConnector
    {

        #region Properties

        /// <summary>
        /// Defaults to false. The wrapper below only calls GetValue and SetValue, so bindings and
        /// styles that set the property directly skip any code added to the wrapper.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(bool), typeof(DigitalControl), new PropertyMetadata(defaultValue: false));


        public bool Value
        {
            get => (bool)this.GetValue(DigitalControl.ValueProperty);
            set => this.SetValue(DigitalControl.ValueProperty, value);
        }

        public static readonly DependencyProperty OffColorProperty = DependencyProperty.Register(nameof(OffColor), typeof(Brush), typeof(DigitalControl), new PropertyMetadata(defaultValue: Brushes.LightGray));

        public Brush OffColor
        {
            get => (Brush)this.GetValue(DigitalControl.OffColorProperty);
            set => this.SetValue(DigitalControl.OffColorProperty, value);
        }

        public static readonly DependencyProperty OnColorProperty = DependencyProperty.Register(nameof(OnColor), typeof(Brush), typeof(DigitalControl), new PropertyMetadata(defaultValue: Brushes.Green));

        public Brush OnColor
        {
            get => (Brush)this.GetValue(DigitalControl.OnColorProperty);
            set => this.SetValue(DigitalControl.OnColorProperty, value);
        }

        /// <summary>
        /// The field is private and the wrapper's setter is private, so only this class can change
        /// UpdateGui while outside code can still read it.
        /// </summary>
        private static readonly DependencyProperty UpdateGuiProperty = DependencyProperty.Register(nameof(UpdateGui), typeof(bool), typeof(DigitalControl), new PropertyMetadata(defaultValue: false));

        public bool UpdateGui
        {
            get => (bool)this.GetValue(DigitalControl.UpdateGuiProperty);
            private set => this.SetValue(DigitalControl.UpdateGuiProperty, value);
        }

        #endregion

        public DigitalControl()
        {
            // Must run before the control is used so that the parts declared in its markup exist.
            this.InitializeComponent();
        }
    }
}
