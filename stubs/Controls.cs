// Stand-in for Silverlight's controls, shapes, brushes, transforms, images and storyboards
// (System.Windows.Controls, .Shapes, .Media, .Media.Imaging, .Media.Animation): they hold what they are given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event KeyEventHandler KeyDown;

        // GotFocus is raised before the control holds the focus.
        public bool Focus()
        {
            // Focus always succeeds here and returns true, even for a hidden or disabled control.
            // Silverlight's Focus returns false when the control can't take the focus.
            Control old = FocusManager.Focused;
            if (old == this)
                return true;
            old?.LostFocus?.Invoke(old, new RoutedEventArgs());
            GotFocus?.Invoke(this, new RoutedEventArgs());
            FocusManager.Focused = this;
            return true;
        }

        internal void Press(Key key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs { Key = key });
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        internal override void OnClick()
        {
            base.OnClick();
            ((Microsoft.Phone.Controls.PhoneApplicationFrame)Application.Current.RootVisual).Navigate(NavigateUri);
        }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        public string SelectedText { get; private set; } = "";

        public void SelectAll()
        {
            SelectedText = Text;
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel { }

    public class RowDefinition
    {
        public string Height { get; set; }
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();

        public static void SetRow(UIElement element, int value) { element.Row = value; }

        public static void SetRowSpan(UIElement element, int value) { element.RowSpan = value; }

        public static int GetRow(UIElement element) { return element.Row; }

        public static int GetRowSpan(UIElement element) { return element.RowSpan; }
    }

    // Builds its ItemTemplate for each item of its ItemsSource.
    public class ItemsControl : Control
    {
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public List<object> Items
        {
            // Each read builds a new list by running ItemTemplate on every item of ItemsSource, so
            // adding to that list changes nothing, and a null ItemTemplate throws. In Silverlight,
            // Items holds the data items themselves.
            get { return ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().Select(ItemTemplate.Build).ToList(); }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
    }
}

namespace System.Windows.Media
{
    public class Brush { }

    public class ImageSource { }

    public class Transform { }

    public class CompositeTransform : Transform
    {
        public double TranslateY { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline
    {
        internal object Target;
        internal string TargetName;
        internal PropertyPath TargetProperty;
        internal FrameworkElement Scope;

        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    // Nothing is drawn: Begin puts each animated property at its end value at once.
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTarget(Timeline element, object value) { element.Target = value; }

        public static void SetTargetName(Timeline element, string name) { element.TargetName = name; }

        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path; }

        public void Begin()
        {
            foreach (DoubleAnimation animation in Children.OfType<DoubleAnimation>().Where(a => a.To != null))
            {
                object target = animation.Target ?? animation.Scope.FindName(animation.TargetName);
                string[] steps = animation.TargetProperty.Path.Split(").(").Select(s => s.Trim('(', ')').Split('.').Last()).ToArray();
                foreach (string step in steps.Take(steps.Length - 1))
                    target = target.GetType().GetProperty(step).GetValue(target);
                target.GetType().GetProperty(steps.Last()).SetValue(target, animation.To.Value);
            }
        }
    }
}
