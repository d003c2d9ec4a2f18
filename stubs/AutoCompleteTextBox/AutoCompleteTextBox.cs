// Stand-in for AutoCompleteTextBox (not served by the package registry): only the members this program calls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace AutoCompleteTextBox.Editors
{
    /// <summary>
    /// A text box that asks its Provider for suggestions while the user types (200 ms after the last
    /// keystroke) and lists them in a popup; clicking one makes it the SelectedItem and puts its
    /// DisplayMember in the text. Editing the text afterwards clears SelectedItem.
    /// </summary>
    public class AutoCompleteTextBox : UserControl
    {
        public static readonly DependencyProperty ProviderProperty = DependencyProperty.Register(
            nameof(Provider), typeof(ISuggestionProvider), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(AutoCompleteTextBox),
            new PropertyMetadata(null, (d, e) => ((AutoCompleteTextBox)d)._list.DisplayMemberPath = (string)e.NewValue));

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            nameof(Watermark), typeof(string), typeof(AutoCompleteTextBox));

        private readonly TextBox _textBox;
        private readonly TextBlock _watermark;
        private readonly ListBox _list;
        private readonly Popup _popup;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        private bool _updating;

        public AutoCompleteTextBox()
        {
            _textBox = new TextBox();
            _textBox.TextChanged += OnTextChanged;
            _textBox.LostKeyboardFocus += (s, e) => _popup.IsOpen = false;

            _watermark = new TextBlock { IsHitTestVisible = false, Foreground = Brushes.Gray, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            _watermark.SetBinding(TextBlock.TextProperty, new Binding(nameof(Watermark)) { Source = this });

            // Nothing in the list takes focus, so typing goes on in the text box.
            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(FocusableProperty, false));
            _list = new ListBox { Focusable = false, MaxHeight = 240, ItemContainerStyle = itemStyle };
            _list.SetBinding(MinWidthProperty, new Binding(nameof(ActualWidth)) { Source = _textBox });
            _list.PreviewMouseLeftButtonUp += OnListClick;

            _popup = new Popup { Child = _list, PlacementTarget = _textBox, Placement = PlacementMode.Bottom, StaysOpen = false };
            _timer.Tick += (s, e) => { _timer.Stop(); ShowSuggestions(); };

            var grid = new Grid();
            grid.Children.Add(_textBox);
            grid.Children.Add(_watermark);
            grid.Children.Add(_popup);
            Content = grid;
            Focusable = false;
            IsTabStop = false;
        }

        public ISuggestionProvider Provider { get => (ISuggestionProvider)GetValue(ProviderProperty); set => SetValue(ProviderProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>Property path of the items shown in the list and put in the text box.</summary>
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }

        public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _watermark.Visibility = string.IsNullOrEmpty(_textBox.Text) ? Visibility.Visible : Visibility.Collapsed;

            // Only typing asks for suggestions; text set from code does not.
            if (_updating || !_textBox.IsKeyboardFocusWithin)
            {
                return;
            }

            if (SelectedItem != null && DisplayText(SelectedItem) != _textBox.Text)
            {
                Update(() => SelectedItem = null);
            }

            _timer.Stop();
            _timer.Start();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteTextBox)d;
            if (!box._updating)
            {
                box.Update(() => box._textBox.Text = box.DisplayText(e.NewValue));
            }
        }

        private void ShowSuggestions()
        {
            var items = Provider?.GetSuggestions(_textBox.Text)?.Cast<object>().ToList();
            _list.ItemsSource = items;
            _list.SelectedIndex = -1;
            _popup.IsOpen = items != null && items.Count > 0 && _textBox.IsKeyboardFocusWithin;
        }

        private void OnListClick(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(_list, e.OriginalSource as DependencyObject) is ListBoxItem container)
            {
                Commit(_list.ItemContainerGenerator.ItemFromContainer(container));
            }
        }

        private void Commit(object item)
        {
            _timer.Stop();
            Update(() =>
            {
                SelectedItem = item;
                _textBox.Text = DisplayText(item);
            });
            _popup.IsOpen = false;
            _textBox.CaretIndex = _textBox.Text.Length;
            _textBox.Focus();
        }

        private void Update(Action change)
        {
            _updating = true;
            try
            {
                change();
            }
            finally
            {
                _updating = false;
            }
        }

        private string DisplayText(object item)
        {
            var value = item;
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                foreach (var name in DisplayMember.Split('.'))
                {
                    value = value?.GetType().GetProperty(name)?.GetValue(value);
                }
            }

            return value?.ToString() ?? string.Empty;
        }
    }
}
