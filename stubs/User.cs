// Stand-in for the phone's touch screen, Back key and orientation sensor: the user's input reaches
// the app on its UI thread as the element's own event, the page's OnBackKeyPress or OrientationChanged.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Stubs
{
    public static class Phone
    {
        private static PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)Application.Current.RootVisual; }
        }

        // A button, a menu item or an app bar entry is clicked; any other control takes the focus.
        public static void Tap(object target)
        {
            Run(() =>
            {
                if (target is ApplicationBarMenuItem item)
                {
                    if (item.IsEnabled)
                        item.OnClick();
                }
                else if (target is ButtonBase button)
                    button.OnClick();
                else
                    ((Control)target).Focus();
            });
        }

        public static void Type(TextBox box, string text)
        {
            Run(() =>
            {
                box.Focus();
                // The text is set whole, with no KeyDown for each character as typing on the
                // phone's keyboard gives.
                box.Text = text;
            });
        }

        public static void Press(Control control, Key key)
        {
            Run(() => control.Press(key));
        }

        // A link followed inside a page.
        public static void Follow(WebBrowser browser, Uri link)
        {
            Run(() => browser.Navigate(link));
        }

        public static void Back()
        {
            Run(() =>
            {
                var e = new CancelEventArgs();
                ((PhoneApplicationPage)Frame.Content).BackKeyPress(e);
                if (!e.Cancel)
                    Frame.Back();
            });
        }

        public static void Turn(PageOrientation orientation)
        {
            Run(() => ((PhoneApplicationPage)Frame.Content).Turn(orientation));
        }

        // What the user taps in the next message box that offers a choice.
        public static void WillAnswer(MessageBoxResult answer)
        {
            MessageBox.Answer = answer;
        }

        private static void Run(Action action)
        {
            Deployment.Current.Dispatcher.Invoke(action);
        }
    }
}
