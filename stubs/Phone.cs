// Stand-in for Microsoft.Phone (Controls, Shell, Tasks), the Silverlight toolkit's ContextMenu and MenuItem,
// Microsoft.Advertising.Mobile.UI's AdControl and the phone's System.Net.HttpUtility. The frame, the browser
// and the tasks write a line for what the phone would show.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { PortraitUp, LandscapeLeft }

    public class OrientationChangedEventArgs : EventArgs { }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }

        public Uri Uri { get; }
    }

    public class PhoneApplicationPage : ContentControl
    {
        internal Uri Source;

        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public NavigationService NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; private set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }

        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        internal void Turn(PageOrientation orientation)
        {
            Orientation = orientation;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs());
        }
    }

    // Shows the page whose .xaml stands at the path in the app's assembly; keeps the pages to go back to.
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<PhoneApplicationPage> journal = new List<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public void Navigate(Uri source)
        {
            // This runs at once on the UI thread, and the caller waits for the new page to be
            // shown. The phone's frame navigates asynchronously. Every call adds a new page
            // instance to the journal.
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                string[] parts = source.OriginalString.Split('?', 2);
                Assembly app = Application.Current.GetType().Assembly;
                Stream xaml = Xaml.Open(new Uri("/" + app.GetName().Name + ";component" + parts[0], UriKind.Relative));
                if (xaml == null)
                {
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(source, new FileNotFoundException(parts[0])));
                    return;
                }
                var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(XElement.Load(xaml).Attribute(Xaml.X + "Class").Value));
                page.Source = source;
                page.NavigationService = new NavigationService(this);
                foreach (string[] pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=', 2)))
                    page.NavigationContext.QueryString[pair[0]] = pair.Length > 1 ? pair[1] : "";
                journal.Add(page);
                Show(page);
            });
        }

        public void GoBack()
        {
            journal.RemoveAt(journal.Count - 1);
            Show(journal.Last());
        }

        // The Back key on the first page leaves the app.
        internal void Back()
        {
            if (journal.Count > 1)
            {
                GoBack();
                return;
            }
            journal.Clear();
            Content = null;
            Console.WriteLine("frame: the app is closed");
        }

        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            Console.WriteLine("frame: shows " + page.Source);
            var e = new NavigationEventArgs(page.Source);
            page.NavigatedTo(e);
            Navigated?.Invoke(this, e);
        }
    }

    // The renderer: downloads the page with the framework's HTTP client (so the proxy setting applies).
    public class WebBrowser : Control
    {
        private readonly CookieContainer cookies = new CookieContainer();
        private Uri source;
        private string html = "";

        public bool IsScriptEnabled { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// Only the HTML text is fetched, and Navigating is raised synchronously. No images,
        /// scripts or frames are loaded and nothing is rendered, unlike the phone's browser
        /// control.
        /// </summary>
        public void Navigate(Uri uri)
        {
            var navigating = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return;
            var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, Proxy = WebRequest.DefaultWebProxy });
            client.GetStringAsync(uri).ContinueWith(download => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                client.Dispose();
                if (download.IsFaulted)
                {
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(uri, download.Exception.InnerException));
                    Console.WriteLine("browser: can't load " + uri);
                    return;
                }
                source = uri;
                html = download.Result;
                var e = new NavigationEventArgs(uri);
                Navigated?.Invoke(this, e);
                LoadCompleted?.Invoke(this, e);
                Console.WriteLine("browser: loaded " + uri);
            }));
        }

        public CookieCollection GetCookies()
        {
            return cookies.GetCookies(source);
        }

        // Runs only what the app runs, the title of the page, and only while scripts are on.
        public object InvokeScript(string scriptName, params string[] args)
        {
            if (!IsScriptEnabled || scriptName != "eval" || args[0] != "document.title.toString()")
                throw new InvalidOperationException("The script can't run.");
            return WebUtility.HtmlDecode(Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value);
        }
    }

    public class ContextMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();
    }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }
    }

    public static class ContextMenuService
    {
        private static readonly ConditionalWeakTable<UIElement, ContextMenu> menus = new ConditionalWeakTable<UIElement, ContextMenu>();

        public static void SetContextMenu(UIElement element, ContextMenu value) { menus.AddOrUpdate(element, value); }

        public static ContextMenu GetContextMenu(UIElement element) { return menus.TryGetValue(element, out ContextMenu menu) ? menu : null; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Here the button derives from the menu item, so a test for ApplicationBarMenuItem also
    /// matches buttons. On the phone the two classes share only the IApplicationBarMenuItem
    /// interface.
    /// </summary>
    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Tasks
{
    public class MediaPlayerLauncher
    {
        public Uri Media { get; set; }

        /// <summary>
        /// Show only writes a line, and the app keeps running. On the phone, launching the task
        /// deactivates the app.
        /// </summary>
        public void Show() { Console.WriteLine("MediaPlayerLauncher: plays " + Media); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show() { Console.WriteLine("WebBrowserTask: opens " + Uri); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// A null Body throws here. The phone opens the composer with an empty body.
        /// </summary>
        public void Show() { Console.WriteLine("EmailComposeTask: to " + To + ", " + Subject + ": " + Body.Replace("\n", " ")); }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    // The ad service's control: it holds its ids; no ad is fetched.
    public class AdControl : FrameworkElement
    {
        public string AdUnitId { get; set; }
        public string ApplicationId { get; set; }
        public bool IsAutoCollapseEnabled { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }

        public static string UrlDecode(string url) { return WebUtility.UrlDecode(url); }
    }
}
