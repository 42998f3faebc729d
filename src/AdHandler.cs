/*
 * Fetches an ad description from a web server and places the matching ad content into a given
 * panel. checkAd works out the seconds since the first recorded start and passes that to GetData,
 * which sends an asynchronous request. HandleResponse then runs off the UI thread, scans the reply
 * line by line and queues UI work through the dispatcher. Parsed ids, links, target and hideAfter
 * are kept in fields that the queued lambdas and click handlers read later, and showAd slides the
 * panel in once content exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

/// <summary>
/// Carries the request into the async callback so HandleResponse can end it and keep the response.
/// </summary>
public class UpdateState
{
    public HttpWebRequest AsyncRequest { get; set; }
    public HttpWebResponse AsyncResponse { get; set; }
}

public class AdHandler
{
    /// <summary>
    /// Overwritten only when the detailed Microsoft match succeeds; the queued AdControl setup
    /// reads both ids when it runs on the UI thread.
    /// </summary>
    private string adUnitId = "YOUR_AD_UNIT_ID";
    private string applicationId = "YOUR_APPLICATION_ID";
    private Uri imageUri, linkUri, browserUri;
    /// <summary>
    /// Shared by Banner and Website blocks, so whichever block was parsed last decides how both
    /// kinds of clicks behave.
    /// </summary>
    private string target;
    private bool hideAfter;
    private Panel ad;
    /// <summary>
    /// When null, a "browser" target opens nothing, though hideAfter still applies.
    /// </summary>
    private WebBrowser browser;
    
    public AdHandler(Panel _ad, WebBrowser _browser)
    {
        ad = _ad;
        browser = _browser;
    }

    public void checkAd()
    {
        // The first start time lives in the isolated storage file firstStart. Any failure to open
        // or parse it, including a missing file, falls into the catch, which rewrites it with the
        // current time so the age starts at zero.
        IsolatedStorageFile settings = IsolatedStorageFile.GetUserStoreForApplication();
        StreamReader reader = null;
        DateTime start;
        StreamWriter writer;

        try
        {
            reader = new StreamReader(new IsolatedStorageFileStream("firstStart", System.IO.FileMode.Open, settings));
            // Writing and reading both use the current culture's date format; if parsing fails,
            // the catch treats this as a first start.
            start = Convert.ToDateTime(reader.ReadLine());
            reader.Close();
        }
        catch
        {
            if (reader != null)
            {
                reader.Close();
            }
            writer = new StreamWriter(new IsolatedStorageFileStream("firstStart", System.IO.FileMode.Create, settings));
            start = DateTime.Now;
            writer.WriteLine(start);
            writer.Close();
        }

        // Whole seconds since first start, e.g. first start 10:00:00 and now 10:05:30 give 330.
        int diff = (int)DateTime.Now.Subtract(start).TotalSeconds;

        GetData(diff);
    }


    /// <summary>
    /// Builds the query from the age in seconds, the assembly's simple name, the culture name and
    /// the hour of day (e.g. age=330&amp;...&amp;mkt=en-US&amp;hour=14), then returns at once; the
    /// reply arrives in HandleResponse on a background thread.
    /// </summary>
    public void GetData(int alter)
    {
        DateTime now = DateTime.Now;
        CultureInfo culture = CultureInfo.CurrentCulture;
        AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
        UriBuilder uriBuilder = new UriBuilder("http://wp7.adserver.example/ads");
        uriBuilder.Query = "age=" + alter.ToString() + "&name=" + HttpUtility.UrlEncode(assemblyName.Name) + "&mkt=" + culture.Name + "&hour=" + now.Hour;
        var request = (HttpWebRequest)HttpWebRequest.Create(uriBuilder.Uri);
        var stateObject = new UpdateState();
        stateObject.AsyncRequest = request;

        request.BeginGetResponse(new AsyncCallback(HandleResponse), stateObject);
    }
    void HandleResponse(IAsyncResult asyncResult)
    {
        var stateObject = (UpdateState)asyncResult.AsyncState;
        var request = stateObject.AsyncRequest;
        // A WebException ends the request silently and no ad is shown.
        try
        {
            stateObject.AsyncResponse = (HttpWebResponse)request.EndGetResponse(asyncResult);
        }
        catch (WebException)
        {
            return;
        }
        
        string data = string.Empty;
        using (Stream responseStream = stateObject.AsyncResponse.GetResponseStream())
        using (StreamReader sr = new StreamReader(responseStream))
        {
            // Each ad block is expected as a tag line followed by three more lines. These are
            // appended without separators so one regex can span them; past the end of the stream
            // ReadLine yields null, which appends nothing.
            while (!sr.EndOfStream)
            {
                data = sr.ReadLine();
                // The presence test accepts any character around true, while the detailed match
                // below needs single quotes; if the detailed match fails, the control is still
                // added with the ids the fields already held.
                if (Regex.IsMatch(data, "<Microsoft.*show=.true.*>"))
                {
                    data = data + sr.ReadLine() + sr.ReadLine() + sr.ReadLine();
                    var match = Regex.Match(data, @"<Microsoft.*show='true'.*>.*<adUnitId>(?<adUnitId>.*)</adUnitId>.*<applicationId>(?<applicationId>.*)</applicationId>");
                    if (match.Success == true)
                    {
                        adUnitId = match.Groups["adUnitId"].Value;
                        applicationId = match.Groups["applicationId"].Value;
                    }

                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        var uiElement = new AdControl();
                        uiElement.IsAutoCollapseEnabled = true;
                        uiElement.IsAutoRefreshEnabled = true;
                        uiElement.Height = 80;
                        uiElement.Width = 480;
                        uiElement.AdUnitId = adUnitId;
                        uiElement.ApplicationId = applicationId;
                        
                        ad.Children.Add(uiElement);
                        showAd();

                    });
                }
                // data still holds any lines appended above, so one accumulated string can satisfy
                // more than one block check.
                if (Regex.IsMatch(data, @"<Banner.*show='true'"))
                {
                    data = data + sr.ReadLine() + sr.ReadLine() + sr.ReadLine();
                    var match = Regex.Match(data, @"<Banner.*show='true'.*target='(?<target>.*)'.*hideAfter='(?<hideAfter>.*)'.*>.*<imageUrl>(?<imageUrl>.*)</imageUrl>.*<linkUrl>(?<linkUrl>.*)</linkUrl>");
                    // When the match fails its groups are empty, so new Uri("") throws and
                    // continue moves to the next line without showing a banner.
                    try
                    {
                        imageUri = new Uri(match.Groups["imageUrl"].Value);
                        linkUri = new Uri(match.Groups["linkUrl"].Value);
                        target = match.Groups["target"].Value;
                        hideAfter = match.Groups["hideAfter"].Value == "true";
                    }
                    catch
                    {
                        continue;
                    }
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        var uiElement = new Image();
                        uiElement.Source = new BitmapImage(imageUri);
                        // The transparent button is added after the image so it is drawn above it
                        // and takes the taps.
                        var uiElementButton = new Button();
                        uiElementButton.Opacity = 0;
                        uiElementButton.Click += new RoutedEventHandler(_ad_Banner_Click);
                        ad.Children.Add(uiElement);
                        ad.Children.Add(uiElementButton);
                        showAd();
                    });
                }
                if (Regex.IsMatch(data, @"<Website.*show='true'"))
                {
                    data = data + sr.ReadLine() + sr.ReadLine() + sr.ReadLine();
                    var match = Regex.Match(data, @"<Website.*show='true'.*target='(?<target>.*)'.*hideAfter='(?<hideAfter>.*)'.*>.*<height>(?<height>.*)</height>.*<url>(?<url>.*)</url>");
                    int height = 80;
                    // A height that Int16 cannot parse or an invalid url skips this block through
                    // continue.
                    try
                    {
                        
                        target = match.Groups["target"].Value;
                        hideAfter = match.Groups["hideAfter"].Value == "true";
                        height = Convert.ToInt16(match.Groups["height"].Value);
                        browserUri = new Uri(match.Groups["url"].Value);
                    }
                    catch
                    {
                        continue;
                    }
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // height is a local, so each queued lambda keeps its own value, while
                        // browserUri is a shared field read when the lambda runs.
                        var b = new WebBrowser();
                        b.IsScriptEnabled = true;
                        b.Width = 480;
                        b.Height = height;
                        b.Navigate(browserUri);
                        b.LoadCompleted += new LoadCompletedEventHandler(b_LoadCompleted);
                        ad.Children.Add(b);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Opens linkUri in the in-app browser or through the system browser task depending on target;
    /// any other target opens nothing, and hideAfter collapses the whole panel either way.
    /// </summary>
    void _ad_Banner_Click(object sender, RoutedEventArgs e)
    {
        if (target == "browser" && browser != null)
        {
            browser.Navigate(linkUri);
        }
        else if (target == "task")
        {
            var t = new WebBrowserTask();
            t.Uri = linkUri;
            t.Show();
        }
        if (hideAfter)
        {
            ad.Visibility = Visibility.Collapsed;
        }
    }
    /// <summary>
    /// Runs once per ad browser: after the first page loads it starts intercepting later
    /// navigations, unhooks itself and slides the panel in. The local browser here is the ad's own
    /// control and shadows the field.
    /// </summary>
    void b_LoadCompleted(object sender, NavigationEventArgs e)
    {
        WebBrowser browser = sender as WebBrowser;
        browser.Navigating += new EventHandler<NavigatingEventArgs>(_ad_Browser_Click);
        browser.LoadCompleted -= b_LoadCompleted;
        showAd();
    }
    /// <summary>
    /// Links followed inside the ad are cancelled and reopened in the in-app or system browser per
    /// target; with any other target the ad browser navigates itself.
    /// </summary>
    void _ad_Browser_Click(object sender, NavigatingEventArgs e)
    {
        if (target == "browser"  && browser != null)
        {
            e.Cancel = true;
            browser.Navigate(e.Uri);
        }
        else if (target == "task")
        {
            e.Cancel = true;
            var t = new WebBrowserTask();
            t.Uri = e.Uri;
            t.Show();
        }
        if (hideAfter)
        {
            ad.Visibility = Visibility.Collapsed;
        }
    }
    /// <summary>
    /// Animates TranslateY to 0 over one second from whatever offset the panel has, so the panel's
    /// RenderTransform must be a CompositeTransform for the property path to resolve.
    /// </summary>
    void showAd()
    {
        DoubleAnimation da = new DoubleAnimation();
        da.Duration = new Duration(TimeSpan.FromSeconds(1));
        da.To = 0;

        Storyboard sb = new Storyboard();
        sb.Duration = new Duration(TimeSpan.FromSeconds(1));
        sb.Children.Add(da);
        Storyboard.SetTarget(da, ad);
        Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));
        sb.Begin();
    }



} 
