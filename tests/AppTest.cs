/*
 * Base class for the app tests. Each instance empties the isolated store, sends all web traffic
 * through a new loopback WebServer and captures standard output, so the app's requests reach
 * Server and its logged events can be read through Output. Start builds a new App on the main
 * page, and Find, Browse, Tree and Button then search whatever page the root frame holds. WaitFor
 * polls a condition and then drains the UI dispatcher; WaitForOutput counts occurrences of a
 * logged line on top of it. Parallel runs are switched off because the store, the proxy and the
 * console writer are shared by the whole process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Controls;
using IncognitoBrowser;
using Microsoft.Phone.Controls;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the app from an empty store, with the app's fixed servers at the loopback server.
public abstract class AppTest
{
    /// <summary>
    /// One server per test; its Port sets both the proxy and Site.
    /// </summary>
    protected readonly WebServer Server = new WebServer();
    private readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The synchronized writer locks itself on each write, and Output locks the same object, so a
    /// read never sees half a write.
    /// </summary>
    private readonly TextWriter console;
    /// <summary>
    /// Host and port with no scheme, in the form a user types into the address box.
    /// </summary>
    protected readonly string Site;
    protected App App;

    protected AppTest()
    {
        IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
        // Deleting every file makes each test start like a fresh install, with no bookmarks,
        // password or settings.
        foreach (string file in store.GetFileNames())
            store.DeleteFile(file);
        // Requests to fixed outside hosts go through this proxy too, so request lines carry
        // absolute URLs.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
        console = TextWriter.Synchronized(output);
        Console.SetOut(console);
        Site = "127.0.0.1:" + Server.Port;
    }

    // What the app has written to standard output.
    protected string Output
    {
        get { lock (console) return output.ToString(); }
    }

    protected PhoneApplicationPage Page
    {
        get { return (PhoneApplicationPage)App.RootFrame.Content; }
    }

    /// <summary>
    /// Each call makes a new App over the same store, so a second Start acts as the next run; query
    /// is appended to the main page URI.
    /// </summary>
    protected void Start(string query = "")
    {
        App = new App();
        App.RootFrame.Navigate(new Uri("/MainPage.xaml" + query, UriKind.Relative));
    }

    protected static string ReadStore(string file)
    {
        using (var reader = new StreamReader(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(file, FileMode.Open)))
            return reader.ReadToEnd();
    }

    protected static void WriteStore(string file, string content)
    {
        using (var writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(file, FileMode.Create)))
            writer.Write(content);
    }

    protected T Find<T>(string name)
    {
        // A name that is not on the page gives null.
        return (T)Page.FindName(name);
    }

    // The user types an address into the address box and presses Enter.
    protected void Browse(string address)
    {
        var box = Find<TextBox>("_urlBox");
        Phone.Type(box, address);
        Phone.Press(box, System.Windows.Input.Key.Enter);
    }

    /// <summary>
    /// Splitting on the line gives one more piece than there are occurrences; two loads give three
    /// pieces, which satisfies times 2.
    /// </summary>
    protected void WaitForOutput(string line, int times = 1)
    {
        WaitFor(() => Output.Split(line).Length > times);
    }

    protected static void WaitFor(Func<bool> condition)
    {
        // Fails the test after 20 seconds and polls every 20 ms.
        DateTime until = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < until, "timed out");
            Thread.Sleep(20);
        }
        // The UI thread finishes what it was doing when the condition came true.
        using (var done = new ManualResetEventSlim())
        {
            // Queued behind the work already on the dispatcher, so done is only set after that
            // work has run.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(done.Set);
            Assert.True(done.Wait(20000), "timed out");
        }
    }

    // Everything the page shows, its items built from their templates.
    protected static IEnumerable<object> Tree(object element)
    {
        yield return element;
        IEnumerable children = element is Panel panel ? panel.Children
            : element is ItemsControl items ? items.Items
            : element is ContentControl content && content.Content != null ? new[] { content.Content }
            : new object[0];
        foreach (object child in children)
            foreach (object inner in Tree(child))
                yield return inner;
    }

    protected ButtonBase Button(string content, object within = null)
    {
        // Returns the first match in depth-first order and throws if there is none; within narrows
        // the search when several panels each have an ok button.
        return Tree(within ?? Page).OfType<ButtonBase>().First(b => content.Equals(b.Content));
    }
}
