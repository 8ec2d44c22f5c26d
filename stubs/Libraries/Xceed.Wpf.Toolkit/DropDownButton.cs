// Stand-in for Xceed.Wpf.Toolkit.DropDownButton: a toggle button that shows DropDownContent in a popup and raises Opened.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class DropDownButton : ToggleButton
    {
        readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent", typeof(object), typeof(DropDownButton),
            new PropertyMetadata(null, (d, e) => ((DropDownButton)d)._popup.Child = e.NewValue as UIElement));

        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        public DropDownButton()
        {
            _popup.PlacementTarget = this;
            _popup.Opened += (s, e) => RaiseEvent(new RoutedEventArgs(OpenedEvent, this));
            // The button takes no clicks while open, so the click that closes the popup does not open it again.
            _popup.Closed += (s, e) =>
            {
                IsChecked = false;
                IsHitTestVisible = true;
            };
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            IsHitTestVisible = false;
            _popup.IsOpen = true;
        }
    }
}
