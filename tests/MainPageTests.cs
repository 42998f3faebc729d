/*
 * Checks the main browser page through user actions. It covers typed addresses and search text,
 * the loading bar, history and Back, the app bar that slides by its transform, cookie clearing,
 * media links, the scripting switch kept across runs, landscape layout, the exit button and the
 * about page. Both classes derive from AppTest, so each test gets an empty store, its own server
 * and captured output, and browser results are read as lines such as "browser: loaded" in Output.
 * Start is called twice where a setting must carry into the next run.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Stubs;
using Xunit;

public class MainPageTests : AppTest
{
    [Fact]
    public void BrowsesToATypedAddress()
    {
        Server.Serve("/page", "<html><title>Page</title></html>");
        Start();
        // The rectangle's visibility is recorded in the browser's Navigated handler, which gives
        // its state during the load; it starts as Collapsed, so if the event never fires the check
        // fails.
        var bar = Find<Rectangle>("_ladebalken");
        Visibility whileLoading = Visibility.Collapsed;
        Find<WebBrowser>("_browser").Navigated += (s, e) => whileLoading = bar.Visibility;

        Browse(Site + "/page");
        WaitForOutput("browser: loaded http://" + Site + "/page");

        Assert.Equal(Site + "/page", Find<TextBox>("_urlBox").Text);
        Assert.Equal(Visibility.Visible, whileLoading);
        Assert.Equal(Visibility.Collapsed, bar.Visibility);
        Assert.Contains("GET http://" + Site + "/page HTTP/1.1", Server.Requests);
    }

    [Fact]
    public void GoWithThePlaceholderFocusesTheBoxAndOtherTextIsSearched()
    {
        Start();
        var box = Find<TextBox>("_urlBox");
        // While the placeholder is still in the box, go does not navigate and focuses the box
        // instead.
        Phone.Tap(Button("go"));
        Assert.Same(box, FocusManager.GetFocusedElement());
        Assert.Equal("enter url", box.Text);

        Browse("cheap flights");
        WaitForOutput("browser: can't load https://www.google.com/search?q=cheap+flights");
        Assert.Equal("google.com/search?q=cheap+flights", box.Text);
        // A failed load must also hide the loading bar.
        Assert.Equal(Visibility.Collapsed, Find<Rectangle>("_ladebalken").Visibility);
    }
}

public class MainPageBrowserAndAppBarTests : AppTest
{
    [Fact]
    public void BackGoesThroughTheHistoryClosesTheAppBarThenLeaves()
    {
        Server.Serve("/a", "A");
        Server.Serve("/b", "B");
        Start();
        Browse(Site + "/a");
        WaitForOutput("loaded http://" + Site + "/a");
        Browse(Site + "/b");
        WaitForOutput("loaded http://" + Site + "/b");

        // Back first steps through the browser's history, and the box follows the page.
        Phone.Back();
        WaitForOutput("loaded http://" + Site + "/a", 2);
        Assert.Equal(Site + "/a", Find<TextBox>("_urlBox").Text);

        // With the bar open, Back only closes it (800 is the hidden offset) and stays on the page.
        Phone.Tap(Button("..."));
        Phone.Back();
        Assert.Equal(800, ((CompositeTransform)Find<StackPanel>("_appbar").RenderTransform).TranslateY);
        Assert.IsType<IncognitoBrowser.MainPage>(Page);

        // With no history left and the bar closed, Back leaves the app, so the frame holds no
        // page.
        Phone.Back();
        Assert.Null(App.RootFrame.Content);
    }

    [Fact]
    public void CookiesAreDroppedOnceThePageHasLoaded()
    {
        // /c is served with id=1, yet the browser holds no cookies once the load has finished.
        Server.Serve("/c", "C", "id=1");
        Start();
        Browse(Site + "/c");
        WaitForOutput("loaded http://" + Site + "/c");
        Assert.Empty(Find<WebBrowser>("_browser").GetCookies());
    }

    [Fact]
    public void MediaLinksLaunchTheMediaPlayer()
    {
        Server.Serve("/a", "A");
        Start();
        Browse(Site + "/a");
        WaitForOutput("loaded http://" + Site + "/a");

        // The extension is matched without regard to case or query string, so .MP3?x=1 goes to the
        // media player, no navigation happens and the box keeps /a.
        Phone.Follow(Find<WebBrowser>("_browser"), new Uri("http://" + Site + "/song.MP3?x=1"));
        Assert.Contains("MediaPlayerLauncher: plays http://" + Site + "/song.MP3?x=1", Output);
        Assert.Equal(Site + "/a", Find<TextBox>("_urlBox").Text);
    }

    [Fact]
    public void ScriptingIsSwitchedAndKeptForTheNextStart()
    {
        Start();
        Assert.True(Find<WebBrowser>("_browser").IsScriptEnabled);
        Phone.Tap(Find<Button>("_disableScripting"));
        Assert.False(Find<WebBrowser>("_browser").IsScriptEnabled);
        Assert.Equal(Visibility.Collapsed, Find<Button>("_disableScripting").Visibility);
        Assert.Equal(Visibility.Visible, Find<Button>("_enableScripting").Visibility);

        // The second Start reads the stored setting, so scripting stays off.
        Start();
        Assert.False(Find<WebBrowser>("_browser").IsScriptEnabled);
        Phone.Tap(Find<Button>("_enableScripting"));
        Assert.True(Find<WebBrowser>("_browser").IsScriptEnabled);
        Assert.Equal(Visibility.Visible, Find<Button>("_disableScripting").Visibility);
    }

    [Fact]
    public void LandscapePutsTheBrowserAcrossBothRows()
    {
        Start();
        var browser = Find<WebBrowser>("_browser");
        Phone.Turn(PageOrientation.LandscapeLeft);
        // Landscape puts the browser in row 0 spanning two rows; portrait puts it back in row 1
        // with a span of 1.
        Assert.Equal((0, 2), (Grid.GetRow(browser), Grid.GetRowSpan(browser)));
        Phone.Turn(PageOrientation.PortraitUp);
        Assert.Equal((1, 1), (Grid.GetRow(browser), Grid.GetRowSpan(browser)));
    }

    [Fact]
    public void TheAppBarOpensAndClosesAndTheAddressBoxShowsItsFocus()
    {
        Start();
        var appbar = (CompositeTransform)Find<StackPanel>("_appbar").RenderTransform;
        var box = Find<TextBox>("_urlBox");
        var background = Find<Rectangle>("_textboxBG");
        Phone.Tap(Button("..."));
        // Each tap of ... toggles the bar: 0 is open and 800 is closed.
        Assert.Equal(0, appbar.TranslateY);
        Phone.Tap(Button("..."));
        Assert.Equal(800, appbar.TranslateY);

        Phone.Tap(Button("..."));
        // Focusing the box closes the open bar, switches to the edit brush and selects the
        // placeholder so typing replaces it.
        Phone.Tap(box);
        Assert.Equal(800, appbar.TranslateY);
        Assert.Same(App.Resources["PhoneTextBoxEditBackgroundBrush"], background.Fill);
        Assert.Equal("enter url", box.SelectedText);

        Phone.Tap(Button("..."));
        // Browsing also closes the bar and restores the normal box brush.
        Browse(Site + "/a");
        Assert.Equal(800, appbar.TranslateY);
        Assert.Same(App.Resources["PhoneTextBoxBrush"], background.Fill);
    }

    [Fact]
    public void ExitEndsTheAppThroughUnhandledException()
    {
        Start();
        Exception seen = null;
        App.UnhandledException += (s, e) => seen = e.ExceptionObject;
        // Tapping exit throws an Exception with the message Exit; the test gets it from the tap
        // and also through App.UnhandledException.
        Exception error = Assert.Throws<Exception>(() => Phone.Tap(Button("exit")));
        Assert.Equal("Exit", error.Message);
        Assert.Same(error, seen);
    }

    [Fact]
    public void TheAboutPageLoadsTheMakersPageAndGoesBackThroughIt()
    {
        Server.Serve("/about", "About");
        Server.Serve("/more", "More");
        Start();
        Phone.Tap(Button("about"));
        Assert.IsType<About.About>(Page);
        // The about page loads from a fixed outside host, which the test proxy answers.
        WaitForOutput("loaded http://wp7.appmaker.example/about");
        // Unlike the ad request, the space in the name is encoded as %20; the market code varies
        // by machine.
        Assert.Contains(Server.Requests, request => Regex.IsMatch(request, @"^GET http://wp7\.appmaker\.example/about\?name=Incognito%20Browser&version=1\.0\.0\.0&mode=free&mkt=[\w-]* "));

        var browser = Find<WebBrowser>("_browser");
        Phone.Follow(browser, new Uri("http://" + Site + "/more"));
        WaitForOutput("loaded http://" + Site + "/more");
        // Media links from the about page also go to the media player.
        Phone.Follow(browser, new Uri("http://" + Site + "/clip.mp4"));
        Assert.Contains("MediaPlayerLauncher: plays http://" + Site + "/clip.mp4", Output);

        // The first Back returns from /more to the about page and reloads it; the next Back leaves
        // About for the main page.
        Phone.Back();
        WaitForOutput("loaded http://wp7.appmaker.example/about", 2);
        Phone.Back();
        Assert.IsType<IncognitoBrowser.MainPage>(Page);
    }
}
