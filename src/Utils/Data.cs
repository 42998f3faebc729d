/*
 * Defines a bindable bookmark tree: a root holds an observable list of folders, and each folder
 * holds an observable list of bookmarks. Each scalar setter raises PropertyChanged only when the
 * value actually changes, so bound views get no redundant events. Adding or removing items raises
 * the collections' own change events. The collection properties are read-only, so the lists are
 * filled in place rather than replaced.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Favorites
{
    public class root : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once and never replaced, which is why folderCollection needs no change
        /// notification.
        /// </summary>
        private folderCollection _folderCollection= new folderCollection();
        /// <summary>
        /// Loads sample bookmarks from a XAML resource only when that resource exists; any failure
        /// while loading is swallowed, leaving an empty folder list.
        /// </summary>
        public root()
        {
            try
            {
                // GetResourceStream returns null when the resource is absent, which skips
                // LoadComponent.
                Uri resourceUri = new Uri("/ChromeFavorites;component/SampleData/Bookmarks/Bookmarks.xaml", UriKind.Relative);
                if (Application.GetResourceStream(resourceUri) != null)
                    Application.LoadComponent(this, resourceUri);
            }
            catch (Exception)
            { 
            
            }
        }
        public folderCollection folderCollection
        {
            get { return this._folderCollection; }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// As a non-generic type it can be created from XAML, which cannot name generic collection
    /// types.
    /// </summary>
    public class folderCollection: System.Collections.ObjectModel.ObservableCollection<folder>
    {
    }
    public class folder : INotifyPropertyChanged
    {
        private bookmarkCollection _bookmarkCollection = new bookmarkCollection();
        /// <summary>
        /// Read-only like root's list; bookmarks are added to this same instance.
        /// </summary>
        public bookmarkCollection bookmarkCollection
        {
            get { return this._bookmarkCollection; }
        }
        private string _title = string.Empty;
        /// <summary>
        /// id and parent_id are plain integers, 0 until assigned; nothing here checks that a
        /// matching parent exists.
        /// </summary>
        private int _id;
        private int _parent_id;
        public string title
        {
            get { return _title; }
            set
            {
                // Comparing first means assigning an unchanged title raises no event, e.g. setting
                // "News" twice notifies once.
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("title");
                }
            }
        }
        public int id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("id");
                }
            }
        }
        public int parent_id
        {
            get { return _parent_id; }
            set
            {
                if (_parent_id != value)
                {
                    _parent_id = value;
                    OnPropertyChanged("parent_id");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class bookmarkCollection: System.Collections.ObjectModel.ObservableCollection<bookmark>
    {
    }
    /// <summary>
    /// One entry in a folder; besides its text fields it carries two Visibility values meant for
    /// binding.
    /// </summary>
    public class bookmark : INotifyPropertyChanged
    {
        private int _id;
        private int _parent_id;
        private int _index;
        private string _title = string.Empty;
        private string _url = string.Empty;
        /// <summary>
        /// A new bookmark starts with vis_folder Collapsed and vis_link Visible, so anything bound
        /// to them shows the link form until changed.
        /// </summary>
        private System.Windows.Visibility _vis_folder = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _vis_link = System.Windows.Visibility.Visible;
        private string _favicon = string.Empty;
        private string _bigicon = string.Empty;
        
        public int id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("id");
                }
            }
        }
        public int parent_id
        {
            get { return _parent_id ; }
            set
            {
                if (_parent_id != value)
                {
                    _parent_id = value;
                    OnPropertyChanged("parent_id");
                }
            }
        }
        /// <summary>
        /// Plain integer with no range check, 0 until assigned.
        /// </summary>
        public int index
        {
            get { return _index  ; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged("index");
                }
            }
        }
        public string title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("title");
                }
            }
        }
        public string url
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    OnPropertyChanged("url");
                }
            }
        }
        public System.Windows.Visibility vis_folder
        {
            get { return _vis_folder; }
            set
            {
                // Visibility is an enum, so != compares values directly and repeated assignments
                // stay silent.
                if (_vis_folder != value)
                {
                    _vis_folder = value;
                    OnPropertyChanged("vis_folder");
                }
            }
        }
        public System.Windows.Visibility vis_link
        {
            get { return _vis_link; }
            set
            {
                if (_vis_link != value)
                {
                    _vis_link = value;
                    OnPropertyChanged("vis_link");
                }
            }
        }
        public string favicon
        {
            get { return _favicon; }
            set
            {
                if (_favicon != value)
                {
                    _favicon = value;
                    OnPropertyChanged("favicon");
                }
            }
        }
        public string bigicon
        {
            get { return _bigicon; }
            set
            {
                if (_bigicon != value)
                {
                    _bigicon = value;
                    OnPropertyChanged("bigicon");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called only from the setters; the null check covers the case with no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
