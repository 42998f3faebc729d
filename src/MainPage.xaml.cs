/*
 * Browser page: a URL box, a WebBrowser, and a sliding app-bar panel shown and hidden by two
 * animations. Each page change is recorded in its own history list, which the back key uses before
 * leaving the page. Media addresses are handed to the media player, and cookies are marked expired
 * after each navigation. When a page finishes loading, its URL and title are stored so that
 * Open_Favorites can pass them to the bookmark page, which can send a chosen address back through
 * the "url" query key. The script on/off choice is saved in a setting and restored in the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace IncognitoBrowser
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Addresses of the pages shown, oldest first; the last entry is the current page.
        /// </summary>
        private List<Uri> history = new List<Uri>();
        private string currentUrl;
        private string currentTitle;
        private CookieContainer cookieContainer = new CookieContainer();
        /// <summary>
        /// Set by OnBackKeyPress so that the next Navigated event trims history instead of adding
        /// to it.
        /// </summary>
        private bool navigatingBack;
        /// <summary>
        /// Tracks whether the app-bar panel is open, since the show and hide animations keep no
        /// state.
        /// </summary>
        private bool appbarVisible;

        public MainPage()
        {
            InitializeComponent();

            OrientationChanged += new EventHandler<OrientationChangedEventArgs>(MainPage_OrientationChanged);

            AdHandler _ads = new AdHandler(_ad, _browser);
            _ads.checkAd();

            loadIsScriptEnabled();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The bookmark page sends an encoded absolute URL under this key; the Uri constructor
            // needs it absolute.
            if (NavigationContext.QueryString.ContainsKey("url"))
            {
                Uri url = new Uri(HttpUtility.UrlDecode(NavigationContext.QueryString["url"]));
                _browser.Navigate(url);
            }
        }

        void MainPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Contains("Portrait") matches every portrait variant. In portrait the browser sits in
            // row 1 only; in landscape it starts at row 0 and spans both rows.
            if (Orientation.ToString().Contains("Portrait"))
            {
                Grid.SetRow(_browser, 1);
                Grid.SetRowSpan(_browser, 1);
            }
            else
            {
                Grid.SetRow(_browser, 0);
                Grid.SetRowSpan(_browser, 2);
            }
        }

        private void _urlBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Closing the panel, switching to the edit background and selecting the text let the
            // user type a new address straight away.
            this.Close_Appbar(null, null);
            this._textboxBG.Fill = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["PhoneTextBoxEditBackgroundBrush"];
            this._urlBox.SelectAll();
        }

        private void _urlBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this._textboxBG.Fill = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["PhoneTextBoxBrush"];
        }

        private void _urlBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this.Refresh_Click(null, null);
            }
        }

        void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder text is not treated as an address; focus moves to the box instead.
            if (_urlBox.Text == "enter url")
            {
                _urlBox.Focus();
                return;
            }

            Uri target;

            try
            {
                if (_urlBox.Text.StartsWith("http://") || _urlBox.Text.StartsWith("https://"))
                    target = new Uri(_urlBox.Text);
                else
                    target = new Uri("http://" + _urlBox.Text);
            }
            catch (UriFormatException)
            {
                // When no valid Uri can be built, the text, with any scheme removed, is sent as a
                // search query.
                string query = HttpUtility.UrlEncode(_urlBox.Text.Replace("https://", "").Replace("http://", ""));
                target = new Uri("https://www.google.com/search?q=" + query);
            }

            _browser.Navigate(target);

            this._browser.Focus();
            this.Close_Appbar(null, null);
        }

        void _browser_Navigating(object sender, NavigatingEventArgs e)
        {
            this._ladebalkenAnimation.Begin();
            this._ladebalken.Visibility = Visibility.Visible;

            // The query string is cut off before the extension check, so ".../song.mp3?x=1" is
            // tested as ".../song.mp3" and matches.
            string url = e.Uri.ToString().Split('?')[0];
            if (url.ToLower().EndsWith("mp4") ||
                url.ToLower().EndsWith("mp3") ||
                url.ToLower().EndsWith("wav") ||
                url.ToLower().EndsWith("wma") ||
                url.ToLower().EndsWith("3gp") ||
                url.ToLower().EndsWith("3g2") ||
                url.ToLower().EndsWith("aac") ||
                url.ToLower().EndsWith("amr") ||
                url.ToLower().EndsWith("m4v") ||
                url.ToLower().EndsWith("m4a"))
            {
                new MediaPlayerLauncher() { Media = e.Uri }.Show();
            }
            else
            {
                _urlBox.Text = e.Uri.ToString().Replace("http://", "").Replace("https://", "").Replace("www.", "");
            }
        }

        private void _browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // After a back navigation the page being left is dropped: with history A, B, C, going
            // back loads B, and then C is removed, leaving A, B.
            if (navigatingBack)
                history.RemoveAt(history.Count - 1);
            else
                history.Add(e.Uri);

            navigatingBack = false;

            /// clear cookies

            try
            {
                // Each cookie is marked discarded and expired. Any exception is ignored so that
                // cookie handling never interrupts navigation.
                var cookies = _browser.GetCookies();
                foreach (Cookie cookie in cookies)
                {
                    cookie.Discard = true;
                    cookie.Expired = true;
                }
            }
            catch { }
        }

        void _browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            _ladebalken.Visibility = Visibility.Collapsed;
            currentUrl = e.Uri.ToString();
            try
            {
                // Reading the title needs script, so scripting is switched on for the eval call
                // and set back afterwards. If the call fails, the URL is used as the title.
                bool state = _browser.IsScriptEnabled;
                _browser.IsScriptEnabled = true;
                currentTitle = (string)_browser.InvokeScript("eval", new string[] { "document.title.toString()" });
                _browser.IsScriptEnabled = state;
            }
            catch
            {
                currentTitle = e.Uri.ToString();
            }
        }

        void _browser_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            this._ladebalken.Visibility = Visibility.Collapsed;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Closing the panel cancels the press but does not return, so the same press can also
            // go back in history.
            if (appbarVisible)
            {
                appbarVisible = false;
                _hideAppbar.Begin();
                e.Cancel = true;
            }

            // With more than one entry, the previous page is loaded instead of leaving; with one
            // or none, the press is passed on to the base handler.
            if (history.Count > 1)
            {
                navigatingBack = true;

                _browser.Navigate(history[history.Count - 2]);
                e.Cancel = true;
                return;
            }

            base.OnBackKeyPress(e);
        }

        private void Toggle_Appbar(object sender, RoutedEventArgs e)
        {
            if (appbarVisible)
            {
                appbarVisible = false;
                _hideAppbar.Begin();
            }
            else
            {
                appbarVisible = true;
                _showAppbar.Begin();
            }
        }

        private void Close_Appbar(object sender, RoutedEventArgs e)
        {
            if (appbarVisible)
            {
                // The panel stays open while the URL box has focus.
                if (System.Windows.Input.FocusManager.GetFocusedElement() == this._urlBox)
                    return;

                appbarVisible = false;
                _hideAppbar.Begin();
            }
        }

        private void _enableScripting_Click(object sender, RoutedEventArgs e)
        {
            this._browser.IsScriptEnabled = true;
            this._disableScripting.Visibility = Visibility.Visible;
            this._enableScripting.Visibility = Visibility.Collapsed;
            Norbevo.writeSetting("isScriptEnabled", "true");
        }

        private void _disableScripting_Click(object sender, RoutedEventArgs e)
        {
            this._browser.IsScriptEnabled = false;
            this._disableScripting.Visibility = Visibility.Collapsed;
            this._enableScripting.Visibility = Visibility.Visible;
            Norbevo.writeSetting("isScriptEnabled", "false");
        }

        private void loadIsScriptEnabled()
        {
            // Only the stored value "false" disables script; a missing or any other value enables
            // it. The click handlers are reused so the two buttons show the right state and the
            // setting is written again.
            string value = Norbevo.readSetting("isScriptEnabled", "default");
            switch (value)
            {
                case "false":
                    _disableScripting_Click(null, null);
                    break;
                default:
                    _enableScripting_Click(null, null);
                    break;
            }
        }

        private void Open_Favorites(object sender, RoutedEventArgs e)
        {
            // Both values are encoded and both keys are always sent, since the bookmark page reads
            // each key without checking for it.
            this.NavigationService.Navigate(new Uri("/Bookmark/MainPage.xaml?currentUrl=" + HttpUtility.UrlEncode(currentUrl) + "&currentTitle=" + HttpUtility.UrlEncode(currentTitle), UriKind.Relative));
        }

        private void Exit(object sender, RoutedEventArgs e) { throw new System.Exception("Exit"); }
    }
}
