// Stand-in for Xceed.Wpf.Toolkit.DateTimeUpDown: a text field that edits Value (DateTime?) and raises ValueChanged.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The toolkit's DateTimeUpDown is a Control with spinner buttons, and its arrow keys step the
    /// date part at the caret. This one is only a TextBox, with no spinner and no stepping.
    /// </summary>
    public class DateTimeUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimeUpDown)d).OnValueChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimeUpDown));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        static string Format(DateTime? value) => value?.ToString("G") ?? "";

        void OnValueChanged(DateTime? oldValue, DateTime? newValue)
        {
            Text = Format(newValue);
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        // The typed text becomes Value on Enter or when the field loses focus; text that is no date is put back.
        void Commit()
        {
            if (Text == Format(Value)) return;
            DateTime parsed;
            if (string.IsNullOrWhiteSpace(Text)) Value = null;
            else if (DateTime.TryParse(Text, out parsed)) Value = parsed;
            else Text = Format(Value);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Commit();
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }
    }
}
