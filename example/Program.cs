// The phone's part of starting the app: it creates App, shows its main page (with ?url= from the
// argument, the main page's own deep link) and keeps the app running until standard input ends.
using System;
using System.Net;

namespace IncognitoBrowser
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = new App();
            // Encoded so that & or = in the link stays within the one url value.
            string link = args.Length > 0 ? "?url=" + HttpUtility.UrlEncode(args[0]) : "";
            app.RootFrame.Navigate(new Uri("/MainPage.xaml" + link, UriKind.Relative));
            // The dispatcher's thread is a background thread, so returning here would end the
            // process.
            Console.In.ReadToEnd();
        }
    }
}
