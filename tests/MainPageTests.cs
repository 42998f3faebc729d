using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
        Phone.Tap(Button("go"));
        Assert.Same(box, FocusManager.GetFocusedElement());
        Assert.Equal("enter url", box.Text);

        Browse("cheap flights");
        WaitForOutput("browser: can't load https://www.google.com/search?q=cheap+flights");
        Assert.Equal("google.com/search?q=cheap+flights", box.Text);
        Assert.Equal(Visibility.Collapsed, Find<Rectangle>("_ladebalken").Visibility);
    }
}
