/*
 * Checks the ad strip on the main page and two text checks. Each ad test serves an ad description
 * at /ads from the loopback server, starts the app, waits for the _ad panel to fill or stay empty,
 * then looks at its children and transform. The request's age parameter comes from the stored
 * firstStart value, which the third test writes before each Start. A separate class tests
 * Norbevo.isEmail and Norbevo.isTelefon on sample strings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Stubs;
using Xunit;

public class AdTests : AppTest
{
    /// <summary>
    /// Looked up on every read, so it follows the page of whichever App the latest Start built.
    /// </summary>
    private StackPanel Ad
    {
        get { return Find<StackPanel>("_ad"); }
    }

    [Fact]
    public void MicrosoftAndBannerAdsAreShownAndTheBannerOpensItsLink()
    {
        // One document with two entries: the Microsoft entry becomes an AdControl, and the Banner
        // entry gives an image plus a link; hideAfter='true' should collapse the strip after the
        // link opens.
        Server.Serve("/ads", "<ads>\n<Microsoft show='true'>\n<adUnitId>unit</adUnitId>\n<applicationId>app</applicationId>\n</Microsoft>\n"
            + "<Banner show='true' target='browser' hideAfter='true'>\n<imageUrl>http://" + Site + "/banner.png</imageUrl>\n"
            + "<linkUrl>http://" + Site + "/offer</linkUrl>\n</Banner>\n</ads>\n");
        Server.Serve("/offer", "Offer");
        Start();
        // Three children once both entries are built: the AdControl, the Image and the Button
        // asserted below.
        WaitFor(() => Ad.Children.Count == 3);

        // With an empty store the age is 0 and the space in the name is sent as a plus; mkt and
        // hour differ per machine, so they are matched loosely.
        Assert.Matches(@"^GET http://wp7\.adserver\.example/ads\?age=0&name=Incognito\+Browser&mkt=[\w-]*&hour=\d+ ", Server.Requests.First());
        AdControl control = Ad.Children.OfType<AdControl>().Single();
        Assert.Equal(("unit", "app"), (control.AdUnitId, control.ApplicationId));
        Assert.Equal("http://" + Site + "/banner.png", ((BitmapImage)Ad.Children.OfType<Image>().Single().Source).UriSource.ToString());
        // TranslateY 0 is the slid-in position.
        Assert.Equal(0, ((CompositeTransform)Ad.RenderTransform).TranslateY);

        Phone.Tap(Ad.Children.OfType<Button>().Single());
        WaitForOutput("loaded http://" + Site + "/offer");
        Assert.Equal(Visibility.Collapsed, Ad.Visibility);
    }

    [Fact]
    public void AWebsiteAdSendsItsLinksToThePhonesBrowser()
    {
        // A lone Website entry without an ads wrapper; target='task' sends links the user follows
        // to the phone's browser task.
        Server.Serve("/ads", "<Website show='true' target='task' hideAfter='false'>\n<height>120</height>\n<url>http://" + Site + "/adpage</url>\n</Website>\n");
        Server.Serve("/adpage", "Ad");
        Start();
        WaitFor(() => ((CompositeTransform)Ad.RenderTransform).TranslateY == 0);
        var browser = (WebBrowser)Ad.Children.Single();
        Assert.Equal(120, browser.Height);

        // The followed link is handed off rather than fetched, and hideAfter='false' keeps the
        // strip visible.
        Phone.Follow(browser, new Uri("http://" + Site + "/shop"));
        Assert.Contains("WebBrowserTask: opens http://" + Site + "/shop", Output);
        Assert.Equal(Visibility.Visible, Ad.Visibility);
        Browse(Site + "/adpage");
        // Count 2, because the ad's own browser logged the first load of /adpage.
        WaitForOutput("loaded http://" + Site + "/adpage", 2);
        Assert.DoesNotContain(Server.Requests, request => request.Contains("/shop"));
    }

    [Fact]
    public void NoAdWhenTheServerFailsOrAnEntryDoesNotParse()
    {
        // A first start one hour ago gives an age of 3600 to 3699 seconds, matched by 36\d\d
        // below.
        WriteStore("firstStart", DateTime.Now.AddHours(-1) + "\n");
        // /ads is not served, so the ad fetch fails; browsing must still work and the strip stays
        // empty.
        Server.Serve("/a", "A");
        Start();
        WaitFor(() => Server.Requests.Count == 1);
        Assert.Matches(@"/ads\?age=36\d\d&", Server.Requests[0]);
        Browse(Site + "/a");
        WaitForOutput("loaded http://" + Site + "/a");
        Assert.Empty(Ad.Children);

        // An image URL that is not an address makes the entry fail to parse, which also leaves no
        // ad.
        Server.Serve("/ads", "<Banner show='true' target='browser' hideAfter='true'>\n<imageUrl>no address</imageUrl>\n<linkUrl>x</linkUrl>\n</Banner>\n");
        Start();
        Browse(Site + "/a");
        WaitForOutput("loaded http://" + Site + "/a", 2);
        Assert.Empty(Ad.Children);

        // An unreadable date falls back to age 0.
        WriteStore("firstStart", "not a date\n");
        Start();
        // Five requests: /ads and /a from each of the first two runs, then /ads from this one.
        WaitFor(() => Server.Requests.Count == 5);
        Assert.Contains(Server.Requests, request => request.Contains("/ads?age=0&"));
    }
}

/// <summary>
/// Checks static methods only, so no app is started and there is no AppTest base.
/// </summary>
public class NorbevoTests
{
    [Fact]
    public void EmailAndPhoneNumbersAreRecognised()
    {
        Assert.True(Norbevo.isEmail("some.one@example.com"));
        Assert.False(Norbevo.isEmail("some.one.example.com"));
        Assert.True(Norbevo.isTelefon("+49 (30) 1234567"));
        Assert.True(Norbevo.isTelefon("030/123 456-7"));
        // Seven bare digits are rejected even though each character is a digit.
        Assert.False(Norbevo.isTelefon("1234567"));
        Assert.False(Norbevo.isTelefon("030/12a4567"));
    }
}
