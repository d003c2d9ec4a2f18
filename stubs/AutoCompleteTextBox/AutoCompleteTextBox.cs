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
    /// A text box that asks its Provider for suggestions while the user types (after Delay ms) and
    /// lists them in a popup; clicking one, or Enter on one, makes it the SelectedItem and puts its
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

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            nameof(Watermark), typeof(string), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register(
            nameof(Delay), typeof(int), typeof(AutoCompleteTextBox), new PropertyMetadata(200));

        private readonly TextBox _textBox;
        private readonly TextBlock _watermark;
        private readonly ListBox _list;
        private readonly Popup _popup;
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private bool _updating;

        public AutoCompleteTextBox()
        {
            _textBox = new TextBox();
            _textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            _textBox.PreviewKeyDown += OnPreviewKeyDown;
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

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }

        /// <summary>Milliseconds after the last keystroke before the provider is asked.</summary>
        public int Delay { get => (int)GetValue(DelayProperty); set => SetValue(DelayProperty, value); }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteTextBox)d;
            box._watermark.Visibility = string.IsNullOrEmpty((string)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;

            // Only typing asks for suggestions; text set from code or a binding does not.
            if (box._updating || !box._textBox.IsKeyboardFocusWithin)
            {
                return;
            }

            if (box.SelectedItem != null && box.DisplayText(box.SelectedItem) != (string)e.NewValue)
            {
                box.Update(() => box.SelectedItem = null);
            }

            box._timer.Stop();
            if (box.Delay <= 0)
            {
                box.ShowSuggestions();
                return;
            }

            box._timer.Interval = TimeSpan.FromMilliseconds(box.Delay);
            box._timer.Start();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteTextBox)d;
            if (!box._updating)
            {
                box.Update(() => box.Text = box.DisplayText(e.NewValue));
            }
        }

        private void ShowSuggestions()
        {
            var items = Provider?.GetSuggestions(Text)?.Cast<object>().ToList();
            _list.ItemsSource = items;
            _list.SelectedIndex = -1;
            _popup.IsOpen = items != null && items.Count > 0 && _textBox.IsKeyboardFocusWithin;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down when !_popup.IsOpen:
                    ShowSuggestions();
                    e.Handled = true;
                    break;
                case Key.Down:
                case Key.Up when _popup.IsOpen:
                    var index = _list.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                    _list.SelectedIndex = Math.Max(-1, Math.Min(index, _list.Items.Count - 1));
                    if (_list.SelectedItem != null)
                    {
                        _list.ScrollIntoView(_list.SelectedItem);
                    }

                    e.Handled = true;
                    break;
                case Key.Enter when _popup.IsOpen:
                    // With a single suggestion, Enter takes it without choosing it first.
                    var item = _list.SelectedItem ?? (_list.Items.Count == 1 ? _list.Items[0] : null);
                    if (item != null)
                    {
                        Commit(item);
                        e.Handled = true;
                    }

                    break;
                case Key.Escape when _popup.IsOpen:
                    _popup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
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
                Text = DisplayText(item);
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
