/*
 * Loads a remote about page in an embedded browser, passing the assembly name, version, a fixed
 * mode and the current culture as query values. Media links go to the system player, and the back
 * key steps back through pages loaded here before leaving. A flag set on back and cleared after
 * each load keeps revisited pages from being recorded twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using System.Reflection;

namespace About
{
    public partial class About : PhoneApplicationPage
    {
        /// <summary>
        /// Completed page loads, oldest first; the last entry is the page on screen.
        /// </summary>
        List<Uri> history = new List<Uri>();
        Boolean navigatingBack = false;

        public About()
        {
            InitializeComponent();

            AssemblyName assembly = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

            UriBuilder url = new UriBuilder("http://wp7.appmaker.example/about");
            url.Query = "name=" + assembly.Name + "&version=" + assembly.Version + "&mode=free"+"&mkt=" + culture.Name;

            _browser.Navigate(url.Uri);

        }
        private void _browser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Drops the query so only the path is tested, e.g. "clip.mp4?x=1" becomes "clip.mp4".
            string url = e.Uri.ToString().Split('?')[0];
            if (url.ToLower().EndsWith("mp4") || url.ToLower().EndsWith("mp3") || url.ToLower().EndsWith("wav") || url.ToLower().EndsWith("wma") || url.ToLower().EndsWith("3gp") || url.ToLower().EndsWith("3g2") || url.ToLower().EndsWith("aac") || url.ToLower().EndsWith("amr") || url.ToLower().EndsWith("m4v") || url.ToLower().EndsWith("m4a"))
            {
                MediaPlayerLauncher mediaLauncher = new MediaPlayerLauncher();
                // The browser navigation is not cancelled; the player opens as well.
                mediaLauncher.Media = e.Uri;
                mediaLauncher.Show();
            }
        }

        private void _browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (!navigatingBack)
            {
                history.Add(e.Uri);
            }
            navigatingBack = false;

        }



        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (history.Count > 1)
            {
                navigatingBack = true;
                // Loads the previous entry and drops the current one.
                _browser.Navigate(history[history.Count - 2]);              
                history.RemoveAt(history.Count - 1);
                e.Cancel = true;
            }
            else
                base.OnBackKeyPress(e);
        }
    }
}
