// Stand-in of Silverlight's controls (System.Windows.Controls) that the parts' XAML names. They
// draw nothing: each holds its content and raises its events when the host acts on it.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> Items
        {
            get { return new[] { Content }; }
        }

        internal override void Add(UIElement child)
        {
            Content = child;
        }
    }

    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();

        internal override IEnumerable<UIElement> Items
        {
            get { return Children; }
        }

        internal override void Add(UIElement child)
        {
            Children.Add(child);
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        private bool? _isChecked = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                // Null raises Unchecked in this stub, unlike Silverlight, whose CheckBox raises
                // Indeterminate when IsChecked becomes null.
                _isChecked = value;
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
