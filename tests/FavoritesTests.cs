/*
 * Checks the favorites page opened from the main page. It covers showing the loaded page's title,
 * adding, listing, renaming, deleting and opening bookmarks kept in bookmark.xml, the
 * tiles-or-list choice, a password kept in psw_favorites, and how corrupt stored bookmarks are
 * handled. Tests seed the store with WriteStore before Start, read it back with ReadStore after
 * actions, and call Start again to act as a later run. Helpers find app-bar entries by text,
 * context-menu items by header, and the single bookmark icon in the _bar list. Message boxes and
 * tasks show up as lines in Output.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Stubs;
using Xunit;

public class FavoritesTests : AppTest
{
    /// <summary>
    /// One bookmark whose url is stored URL-encoded, the same form the add test expects the app to
    /// write.
    /// </summary>
    private const string OneBookmark = "<bookmarks><bookmark><id>10</id><parent_id>1</parent_id><index>10</index>"
        + "<title>Example</title><url>http%3A%2F%2Fwww.example.com%2Fx</url></bookmark></bookmarks>";

    private void OpenFavorites()
    {
        Phone.Tap(Button("favorites"));
        // Tapping favorites replaces the frame's page, so Page and Find then refer to the
        // favorites page.
        Assert.IsType<Favorites.MainPage>(Page);
    }

    private ApplicationBarMenuItem AppBar(string text)
    {
        ApplicationBar bar = Page.ApplicationBar;
        // Buttons are searched before menu items; returns null when no entry has that text, which
        // the password test uses to see an entry removed.
        return bar.Buttons.Concat(bar.MenuItems).FirstOrDefault(i => i.Text == text);
    }

    private MenuItem Menu(string header)
    {
        // Uses the context menu of the first button that has one, which means the first bookmark.
        return Tree(Find<ItemsControl>("_bar")).OfType<Button>().Select(ContextMenuService.GetContextMenu)
            .First(m => m != null).Items.First(i => header.Equals(i.Header));
    }

    private string Icon()
    {
        // Single, so this is only valid while exactly one bookmark is shown.
        return ((BitmapImage)Tree(Find<ItemsControl>("_bar")).OfType<Image>().Single().Source).UriSource.ToString();
    }

    [Fact]
    public void FavoritesShowTheLoadedPagesTitleAndGoBack()
    {
        // The &amp; entity must be shown decoded as &.
        Server.Serve("/t", "<html><title>Cheap &amp; good</title></html>");
        Start();
        OpenFavorites();
        // Nothing has loaded yet, so there is nothing to add.
        Assert.Equal(Visibility.Collapsed, Find<Button>("_addBookmark").Visibility);
        Phone.Tap(Button("back"));
        Assert.IsType<IncognitoBrowser.MainPage>(Page);

        // Scripting is turned off before the visit, and the last line checks it is still off after
        // coming back.
        Phone.Tap(Find<Button>("_disableScripting"));
        Browse(Site + "/t");
        WaitForOutput("loaded http://" + Site + "/t");
        OpenFavorites();
        Assert.Equal(Visibility.Visible, Find<Button>("_addBookmark").Visibility);
        Assert.Equal("Cheap & good", Find<TextBlock>("_currentTitle").Text);
        Phone.Tap(Button("back"));
        Assert.False(Find<WebBrowser>("_browser").IsScriptEnabled);
    }

    [Fact]
    public void AnAddedBookmarkIsKeptListedAndOpens()
    {
        Server.Serve("/a", "<title>A</title>");
        Start();
        Browse(Site + "/a");
        WaitForOutput("loaded http://" + Site + "/a");
        OpenFavorites();
        // With no bookmarks stored, _lonely is visible.
        Assert.Equal(Visibility.Visible, Find<TextBlock>("_lonely").Visibility);

        Phone.Tap(Find<Button>("_addBookmark"));
        Assert.Equal(Visibility.Collapsed, Find<TextBlock>("_lonely").Visibility);
        Assert.Contains("<title>A</title>", ReadStore("bookmark.xml"));
        // e.g. the colon becomes %3A and each slash %2F.
        Assert.Contains("<url>" + WebUtility.UrlEncode("http://" + Site + "/a") + "</url>", ReadStore("bookmark.xml"));

        // The bookmark button's content is its URL; tapping it returns to the main page and loads
        // the page a second time.
        Phone.Tap(Button("http://" + Site + "/a"));
        Assert.IsType<IncognitoBrowser.MainPage>(Page);
        WaitForOutput("loaded http://" + Site + "/a", 2);
    }

    [Fact]
    public void BookmarksAreRenamedAndDeleted()
    {
        WriteStore("bookmark.xml", OneBookmark);
        Start();
        OpenFavorites();
        var panel = Find<StackPanel>("_newTitlePanel");
        Phone.Tap(Menu("rename"));
        Assert.Equal(Visibility.Visible, panel.Visibility);
        Assert.Equal("Example", Find<TextBox>("_newTitle").Text);
        // Cancel hides the panel; the stored title is only checked after the ok path.
        Phone.Tap(Button("cancel", panel));
        Assert.Equal(Visibility.Collapsed, panel.Visibility);

        Phone.Tap(Menu("rename"));
        Phone.Type(Find<TextBox>("_newTitle"), "Renamed");
        Phone.Tap(Button("ok", panel));
        Assert.Contains("<title>Renamed</title>", ReadStore("bookmark.xml"));

        Phone.Tap(Menu("delete"));
        // Deleting the only bookmark leaves no bookmark element and shows _lonely again.
        Assert.DoesNotContain("<bookmark>", ReadStore("bookmark.xml"));
        Assert.Equal(Visibility.Visible, Find<TextBlock>("_lonely").Visibility);
    }

    [Fact]
    public void TilesOrListIsKeptForTheNextVisit()
    {
        WriteStore("bookmark.xml", OneBookmark);
        Start();
        OpenFavorites();
        // The two views use different icon URLs for the same bookmark: one built from the bare
        // name example, the other from the full host.
        Assert.Equal("http://icons.example/icons/173/example.png", Icon());
        Phone.Tap(AppBar("list"));
        Assert.Equal("http://grabicon.com/www.example.com.png", Icon());

        // Leaving and reopening favorites must keep the list choice.
        Phone.Tap(Button("back"));
        OpenFavorites();
        Assert.Equal("http://grabicon.com/www.example.com.png", Icon());
        Phone.Tap(AppBar("tiles"));
        Assert.Equal("http://icons.example/icons/173/example.png", Icon());
    }

    [Fact]
    public void APasswordSetInOneRunGuardsTheNext()
    {
        Start();
        OpenFavorites();
        var panel = Find<StackPanel>("_newPswPanel");
        Phone.Tap(AppBar("protect favorites"));
        Phone.Type(Find<TextBox>("_newPsw1"), "secret");
        // Differs only in case, so the comparison is case-sensitive and the entry is rejected.
        Phone.Type(Find<TextBox>("_newPsw2"), "secreT");
        Phone.Tap(Button("ok", panel));
        Assert.Contains("MessageBox: NO MATCH", Output);
        // Two empty entries match but are rejected as too short.
        Phone.Type(Find<TextBox>("_newPsw1"), "");
        Phone.Type(Find<TextBox>("_newPsw2"), "");
        Phone.Tap(Button("ok", panel));
        Assert.Contains("MessageBox: TO SHORT", Output);
        Phone.Type(Find<TextBox>("_newPsw1"), "secret");
        Phone.Type(Find<TextBox>("_newPsw2"), "secret");
        Phone.Tap(Button("ok", panel));
        Assert.Equal(Visibility.Collapsed, panel.Visibility);
        // What an earlier run of the app stored for "secret".
        Assert.Equal("K7gNU3sdo+OL0wNhqoVWhr3g6s1xYv72ol/pe/Unols=\n", ReadStore("psw_favorites"));

        // A new App over the same store must ask for the password before showing favorites.
        Start();
        OpenFavorites();
        Assert.Equal(Visibility.Visible, Find<StackPanel>("_pswPanel").Visibility);
        // Password management stays disabled until the right password is entered.
        Assert.False(AppBar("delete password").IsEnabled);
        Phone.Type(Find<TextBox>("_psw"), "wrong");
        Phone.Tap(Button("ok", Find<StackPanel>("_pswPanel")));
        Assert.Contains("MessageBox: WRONG PASSWORD", Output);
        Phone.Type(Find<TextBox>("_psw"), "secret");
        Phone.Tap(Button("ok", Find<StackPanel>("_pswPanel")));
        Assert.Equal(Visibility.Collapsed, Find<StackPanel>("_pswPanel").Visibility);
        Assert.True(AppBar("change password").IsEnabled);

        // The first delete is answered Cancel, so the password stays and protect favorites is
        // still absent; the second tap is not cancelled, removes the password and brings protect
        // favorites back.
        Phone.WillAnswer(MessageBoxResult.Cancel);
        Phone.Tap(AppBar("delete password"));
        Assert.Null(AppBar("protect favorites"));
        Phone.Tap(AppBar("delete password"));
        Assert.NotNull(AppBar("protect favorites"));
        // The next run shows no password panel, so the deletion reached the store.
        Start();
        OpenFavorites();
        Assert.Equal(Visibility.Collapsed, Find<StackPanel>("_pswPanel").Visibility);
    }

    [Fact]
    public void ACorruptFileOrBookmarkIsReportedByEmail()
    {
        // Truncated XML: the whole file is reported, its content is put into the bug mail after
        // the app name and version, and the file is removed.
        WriteStore("bookmark.xml", "<bookmarks><bookmark>");
        Start();
        OpenFavorites();
        Assert.Contains("MessageBox: OUCH!: Corrupt bookmark file. Please report this bug.", Output);
        WaitForOutput("EmailComposeTask: to bugreport@appmaker.example, Bug in Incognito Browser(1.0.0.0): Corrupt bookmark file.  <bookmarks><bookmark>");
        Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("bookmark.xml"));

        Phone.Tap(Button("back"));
        // One good bookmark plus one with a non-numeric id and no other fields; only that entry is
        // reported and skipped.
        WriteStore("bookmark.xml", OneBookmark.Replace("</bookmarks>", "<bookmark><id>x</id></bookmark></bookmarks>"));
        OpenFavorites();
        Assert.Contains("MessageBox: OUCH!: Corrupt bookmark. Please report this bug.", Output);
        // The good bookmark is still listed.
        Assert.Single(Find<ItemsControl>("_bar").Items);
    }
}
