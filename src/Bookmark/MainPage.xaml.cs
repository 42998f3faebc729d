/*
 * Shows the bookmarks saved in an XML file in isolated storage and lets the user add the page
 * passed in by the browser page, rename, delete and open bookmarks, switch between tile and list
 * views, and lock the page with a password. BookmarkList is the one in-memory list and is bound to
 * _bar. Every change to it calls WriteXml, which rewrites the whole file and then calls ReadXml,
 * so the list shown is always the file as it was just read back. Settings for the view and the
 * password hash go through Norbevo.readSetting and writeSetting, and the constructor must build
 * the app bar before it checks the password.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Xml.Linq;
using System.Xml;
using System.Windows.Threading;

namespace Favorites
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Rebuilt from the file on every ReadXml call and set as _bar's ItemsSource at the end of
        /// that call.
        /// </summary>
        private ObservableCollection<bookmark> BookmarkList = new ObservableCollection<bookmark>();
        private string currentUrl;
        private string currentTitle;

        /// <summary>
        /// Whichever of these two buttons is disabled marks the template currently in use, and
        /// ToggleTemplate reads that state back.
        /// </summary>
        private ApplicationBarIconButton tileButton, listButton;
        /// <summary>
        /// Which items are in the menu depends on whether a password hash is stored; change and
        /// delete are also disabled while the lock panel is showing.
        /// </summary>
        private ApplicationBarMenuItem protectButton, changeButton, deleteButton;

        public MainPage()
        {
            InitializeComponent();

            // Create_Appbar has to run before the lines below, because it is what assigns
            // changeButton and deleteButton.
            Create_Appbar();

            // A stored hash shows the lock panel and keeps change and delete disabled until
            // Check_Password accepts the entry, so the protection cannot be changed or removed
            // without the password.
            if (Norbevo.readSetting("psw_favorites", "default") != "default")
            {
                _pswPanel.Visibility = Visibility.Visible;
                changeButton.IsEnabled = false;
                deleteButton.IsEnabled = false;
            }

            ReadXml();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The indexer needs both keys, and Open_Favorites on the browser page sends both. An
            // empty URL means there is no page to add, so the add control is hidden.
            currentUrl = HttpUtility.UrlDecode(NavigationContext.QueryString["currentUrl"]);

            if (currentUrl == "")
                _addBookmark.Visibility = Visibility.Collapsed;

            currentTitle = HttpUtility.UrlDecode(NavigationContext.QueryString["currentTitle"]);
            _currentTitle.Text = currentTitle;
        }

        private void Create_Appbar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.Mode = ApplicationBarMode.Default;

            tileButton = new ApplicationBarIconButton();
            tileButton.Click += new EventHandler(ToggleTemplate);
            tileButton.Text = "tiles";

            listButton = new ApplicationBarIconButton();
            listButton.Click += new EventHandler(ToggleTemplate);
            listButton.Text = "list";

            // A visible PhoneLightThemeVisibility means a light background, so the dark icon
            // variants are chosen.
            Visibility lightThemeVisibility = (Visibility)System.Windows.Application.Current.Resources["PhoneLightThemeVisibility"];

            if (lightThemeVisibility == Visibility.Visible)
            {
                tileButton.IconUri = new Uri("Assets/dark.tiles.rest.png", UriKind.Relative);
                listButton.IconUri = new Uri("Assets/dark.list.rest.png", UriKind.Relative);
            }
            else
            {
                tileButton.IconUri = new Uri("Assets/bright.tiles.rest.png", UriKind.Relative);
                listButton.IconUri = new Uri("Assets/bright.list.rest.png", UriKind.Relative);
            }

            ApplicationBar.Buttons.Add(tileButton);
            ApplicationBar.Buttons.Add(listButton);

            // Only the stored value "list" selects the list view; the fallback and any other value
            // give the tile view.
            if (Norbevo.readSetting("bookmarkTemplate", "default") == "list")
            {
                listButton.IsEnabled = false;
                _bar.ItemTemplate = (DataTemplate)this.Resources["ListTemplate"];
            }
            else
            {
                tileButton.IsEnabled = false;
                _bar.ItemTemplate = (DataTemplate)this.Resources["TileTemplate"];
            }

            protectButton = new ApplicationBarMenuItem();
            protectButton.Click += new EventHandler(New_Password_Show);
            protectButton.Text = "protect favorites";

            changeButton = new ApplicationBarMenuItem();
            changeButton.Click += new EventHandler(New_Password_Show);
            changeButton.Text = "change password";

            deleteButton = new ApplicationBarMenuItem();
            deleteButton.Click += new EventHandler(Delete_Password);
            deleteButton.Text = "delete password";

            // With a hash stored, the menu offers change and delete; without one, it offers only
            // protect.
            if (Norbevo.readSetting("psw_favorites", "") != "")
            {
                ApplicationBar.MenuItems.Add(changeButton);
                ApplicationBar.MenuItems.Add(deleteButton);
            }
            else
                ApplicationBar.MenuItems.Add(protectButton);
        }

        private void New_Password_Show(object sender, EventArgs e)
        {
            _newPsw1.Text = "";
            _newPsw2.Text = "";

            _newPswPanel.Visibility = Visibility.Visible;
        }

        private void New_Password_Cancel(object sender, RoutedEventArgs e)
        {
            _newPswPanel.Visibility = Visibility.Collapsed;
        }

        private void New_Password(object sender, RoutedEventArgs e)
        {
            // The match check runs first, so two empty boxes get the "too short" message rather
            // than "no match".
            if (_newPsw1.Text != _newPsw2.Text)
            {
                MessageBox.Show("Please enter the same password twice.", "NO MATCH", MessageBoxButton.OK);
                return;
            }

            if (_newPsw1.Text.Length < 1)
            {
                MessageBox.Show("Please enter a password with at least one character.", "TO SHORT", MessageBoxButton.OK);
                return;
            }

            // Stores the Base64 text of the SHA-256 of the UTF-8 password, never the password
            // itself; Check_Password must build the same form for the comparison to succeed.
            Norbevo.writeSetting("psw_favorites", Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(_newPsw1.Text))));

            // This handler serves both protect and change, so the menu may hold either set.
            // Removing all three and adding change and delete back leaves exactly those two, with
            // no duplicates.
            ApplicationBar.MenuItems.Remove(changeButton);
            ApplicationBar.MenuItems.Remove(deleteButton);
            ApplicationBar.MenuItems.Remove(protectButton);

            ApplicationBar.MenuItems.Add(changeButton);
            ApplicationBar.MenuItems.Add(deleteButton);

            _newPswPanel.Visibility = Visibility.Collapsed;
        }

        private void Delete_Password(object sender, EventArgs e)
        {
            MessageBoxResult r = MessageBox.Show("Do you want to turn of password protection?", "DELETE PASSWORD", MessageBoxButton.OKCancel);
            if (r == MessageBoxResult.OK)
            {
                ApplicationBar.MenuItems.Remove(changeButton);
                ApplicationBar.MenuItems.Remove(deleteButton);
                ApplicationBar.MenuItems.Add(protectButton);

                Norbevo.deleteSetting("psw_favorites");
            }
        }

        private void ToggleTemplate(object sender, EventArgs e)
        {
            // A disabled button cannot be clicked, so an enabled tile button means tiles was the
            // one pressed. The template is swapped and the choice is saved for the next visit.
            if (tileButton.IsEnabled)
            {
                tileButton.IsEnabled = false;
                listButton.IsEnabled = true;

                _bar.ItemTemplate = (DataTemplate)this.Resources["TileTemplate"];

                Norbevo.writeSetting("bookmarkTemplate", "tile");
            }
            else
            {
                tileButton.IsEnabled = true;
                listButton.IsEnabled = false;

                _bar.ItemTemplate = (DataTemplate)this.Resources["ListTemplate"];

                Norbevo.writeSetting("bookmarkTemplate", "list");
            }
        }

        // read write xml

        public void ReadXml()
        {
            // When the file is missing, WriteXml creates it from the current list (empty at
            // construction) and then calls ReadXml itself; this outer call then carries on and
            // loads the file again.
            IsolatedStorageFile myStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (!myStore.FileExists("bookmark.xml"))
                WriteXml();

            BookmarkList.Clear();

            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = appStorage.OpenFile("bookmark.xml", FileMode.Open))
                {
                    XmlReader reader = XmlReader.Create(stream);
                    XElement xml;

                    try
                    {
                        // A parse failure closes this stream and reopens the file to read its raw
                        // text for Norbevo.error. It then deletes the file, so the next ReadXml
                        // recreates it through WriteXml. The list stays cleared.
                        xml = XElement.Load(reader);
                    }
                    catch
                    {
                        stream.Close();
                        var r = new StreamReader(new IsolatedStorageFileStream("bookmark.xml", FileMode.Open, appStorage));
                    	Norbevo.error("Corrupt bookmark file.", r.ReadToEnd());
                    	r.Close();

                        appStorage.DeleteFile("bookmark.xml");
                        return;
                    }

                    foreach (XElement bookmark_xml in xml.Elements("bookmark"))
                    {
                        // A non-numeric id, parent_id or index makes the int cast throw
                        // FormatException; only that bookmark is reported and skipped, and the
                        // rest still load.
                        try
                        {
                            bookmark bookmark = new bookmark();
                            bookmark.id = (int)bookmark_xml.Element("id");
                            bookmark.parent_id = (int)bookmark_xml.Element("parent_id");
                            bookmark.index = (int)bookmark_xml.Element("index");
                            // Title and URL are stored URL-encoded by WriteXml, so they are
                            // decoded here.
                            bookmark.title = HttpUtility.UrlDecode(bookmark_xml.Element("title").Value);
                            bookmark.url = HttpUtility.UrlDecode(bookmark_xml.Element("url").Value);

                            if (bookmark.url.Split('/').Length > 2)
                            {
                                string url_hostname = bookmark.url.Split('/')[2];

                                bookmark.favicon = "http://grabicon.com/" + url_hostname + ".png";

                                bookmark.bigicon = System.Text.RegularExpressions.Regex.Replace(url_hostname, @"^[a-z]{1,3}\.", "");
                                bookmark.bigicon = System.Text.RegularExpressions.Regex.Replace(bookmark.bigicon, @"\.[a-z]{2,3}\.", "");
                                bookmark.bigicon = System.Text.RegularExpressions.Regex.Replace(bookmark.bigicon, @"\.[a-z]{2,3}$", "");
                                bookmark.bigicon = System.Text.RegularExpressions.Regex.Replace(bookmark.bigicon, @"[^a-zA-Z0-9_-]", "");
                                bookmark.bigicon = "http://icons.example/icons/173/" + bookmark.bigicon + ".png";
                            }

                            BookmarkList.Add(bookmark);
                        }
                        catch (FormatException)
                        {
                            Norbevo.error("Corrupt bookmark.", bookmark_xml.ToString());
                        }
                    }
                }
            }

            // _lonely is shown only when no bookmark loaded.
            if (BookmarkList.Count == 0)
                _lonely.Visibility = Visibility.Visible;
            else
                _lonely.Visibility = Visibility.Collapsed;

            _bar.ItemsSource = BookmarkList;
        }

        private void WriteXml()
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces any existing file, so the whole list is written out each
            // time.
            var writer = new StreamWriter(new IsolatedStorageFileStream("bookmark.xml", FileMode.Create, storage));

            writer.WriteLine("<?xml version=\"1.0\"?>");
            writer.WriteLine("<bookmarks>");

            foreach (bookmark x in BookmarkList)
            {
                writer.WriteLine("   <bookmark>");
                writer.WriteLine("       <id>" + x.id + "</id>");
                writer.WriteLine("       <parent_id>" + x.parent_id + "</parent_id>");
                writer.WriteLine("       <index>" + x.index + "</index>");
                // URL-encoding turns characters such as '<' and '&' into percent escapes, which
                // keeps the hand-built XML parseable; ReadXml decodes them.
                writer.WriteLine("       <title>" + HttpUtility.UrlEncode(x.title) + "</title>");
                writer.WriteLine("       <url>" + HttpUtility.UrlEncode(x.url) + "</url>");
                writer.WriteLine("   </bookmark>");
            }

            writer.WriteLine("</bookmarks>");
            writer.Close();

            // Reading back rebuilds the list, which fills in favicon and bigicon for bookmarks
            // added in memory and rebinds _bar.
            ReadXml();
        }

        private void Open_Bookmark(object sender, RoutedEventArgs e)
        {
            // The button's Content holds the bookmark URL.
            string newUrl = (sender as Button).Content.ToString();
            // The browser page's OnNavigatedTo reads the "url" key and loads that address.
            this.NavigationService.Navigate(new Uri("/MainPage.xaml?url=" + HttpUtility.UrlEncode(newUrl), UriKind.Relative));
        }

        private void Add_Bookmark(object sender, RoutedEventArgs e)
        {
            // New ids follow the last entry: a last id of 12 gives 13, and an empty list starts at
            // 10. The index is set to the same number.
            int id = 10;
            if (BookmarkList.Count > 0)
                id = BookmarkList[BookmarkList.Count - 1].id + 1;

            bookmark n = new bookmark();
            n.id = id;
            n.parent_id = 1;
            n.index = id;
            n.title = currentTitle;
            n.url = currentUrl;
            BookmarkList.Add(n);

            // Hidden so that the same page is not added twice during this visit.
            _addBookmark.Visibility = Visibility.Collapsed;

            WriteXml();
        }

        private void Delete_Bookmark(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag carries the bookmark id; First expects a bookmark with that id
            // to exist.
            int id = Convert.ToInt32((sender as MenuItem).Tag);
            BookmarkList.Remove(BookmarkList.First(x => x.id == id));

            WriteXml();
        }

        private void Rename_Bookmark_Show(object sender, RoutedEventArgs e)
        {
            int id = Convert.ToInt32((sender as MenuItem).Tag);
            _newTitle.Text = BookmarkList.First(x => x.id == id).title;
            // The id is kept on the text box so that Rename_Bookmark knows which bookmark to
            // change.
            _newTitle.Tag = id;

            _newTitlePanel.Visibility = Visibility.Visible;
        }

        private void Rename_Bookmark_Cancel(object sender, RoutedEventArgs e)
        {
            _newTitlePanel.Visibility = Visibility.Collapsed;
        }

        private void Rename_Bookmark(object sender, RoutedEventArgs e)
        {
            int id = Convert.ToInt32(_newTitle.Tag);
            bookmark b = BookmarkList.First(x => x.id == id);
            // Only the in-memory entry changes here; WriteXml below writes it out and reloads.
            b.title = _newTitle.Text;

            _newTitlePanel.Visibility = Visibility.Collapsed;

            WriteXml();
        }

        private void _newTitle_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the old title lets typing replace it at once.
            _newTitle.SelectAll();
        }

        private void Go_Back(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void Check_Password(object sender, RoutedEventArgs e)
        {
            // Hashes the entry the same way New_Password does and compares it with the stored
            // hash; a match unlocks the page and the two password menu items.
            if (Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(_psw.Text))) == Norbevo.readSetting("psw_favorites", ""))
            {
                _pswPanel.Visibility = Visibility.Collapsed;
                changeButton.IsEnabled = true;
                deleteButton.IsEnabled = true;
            }
            else
            {
                MessageBox.Show("Please enter the correct password.\n\n" + 
                				"If you forget your password, you have to uninstall and reinstall the app. " +
                				"Your favorites will be lost.\n\nClick \"ok\" to try again.", "WRONG PASSWORD", MessageBoxButton.OK);
                // The box is cleared so that the next attempt starts empty.
                _psw.Text = "";
            }
        }
    }
}
