// Stand-in for Silverlight for Windows Phone (System.Windows and its Threading, Input, Navigation and Interop parts):
// the application, its dispatcher, focus and message boxes. Nothing is drawn; properties hold their values.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK, Cancel }

    public class Application
    {
        public static Application Current { get; private set; }

        /// <summary>
        /// Only these three theme entries are present. On the phone the system theme supplies many
        /// more resources, so a lookup of any other theme key fails here.
        /// </summary>
        public ResourceDictionary Resources { get; } = new ResourceDictionary
        {
            ["PhoneTextBoxBrush"] = new Brush(),
            ["PhoneTextBoxEditBackgroundBrush"] = new Brush(),
            ["PhoneLightThemeVisibility"] = Visibility.Collapsed
        };

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, Xaml.Open(resourceLocator));
        }

        public static Stream GetResourceStream(Uri uriResource)
        {
            return Xaml.Open(uriResource);
        }

        internal bool Handle(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DataTemplate
    {
        internal Func<object, object> Build;
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }

        public string Path { get; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }

        public TimeSpan TimeSpan { get; }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        internal int Row, RowSpan = 1;
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public double Width { get; set; }
        public double Height { get; set; }
        public object Tag { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        /// <summary>
        /// Names are filled in only on the root element of a Xaml load, so FindName on any other
        /// element finds nothing. Silverlight searches the namescope that the element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            return Names.TryGetValue(name, out object element) ? element : null;
        }
    }

    public static class MessageBox
    {
        // What the user taps in the next message box that offers a choice; then OK again.
        internal static MessageBoxResult Answer = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox: " + caption + ": " + messageBoxText.Replace("\n", " "));
            MessageBoxResult answer = button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
            Answer = MessageBoxResult.OK;
            return answer;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    // The phone's UI thread: actions run one at a time, in order.
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        internal Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                    Run(action);
            }) { IsBackground = true };
            thread.Start();
        }

        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        // Runs on the UI thread and waits; what escapes it unhandled reaches the caller.
        internal void Invoke(Action a)
        {
            if (Thread.CurrentThread == thread)
            {
                a();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { Run(a); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        private static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) when (!Application.Current.Handle(e)) { throw; }
        }
    }
}

namespace System.Windows.Input
{
    public enum Key { Enter }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public static class FocusManager
    {
        internal static Control Focused;

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }

        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }

        public Uri Uri { get; }
        public Exception Exception { get; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public void Navigate(Uri source) { frame.Navigate(source); }

        public void GoBack() { frame.GoBack(); }
    }
}
