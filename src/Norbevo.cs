using System;
using System.Linq;
using System.Windows;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.Phone.Tasks;

/// <summary>
/// Collection of helper methods for use in other C# Applications
/// </summary>


public class Norbevo
{

    /// <summary>
    /// Call when program needs to exit due to an error that will let the user decide what todo: either close and open a bug report, or continues without doing so.
    /// </summary>
    /// <param name="message">A message describing the problem, that is displayed in the MessageBox to the user</param>
    /// <param name="details">Text with more details (including source code references usually). Is being prepopulated in the body of the email message.</param>
    public static void error(string message, string details)
    {
        // Only OK opens the email draft; Cancel just returns, so the caller carries on.
        if (MessageBox.Show(message + " Please report this bug.", "OUCH!", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
        {
            AssemblyName assembly = new AssemblyName(Assembly.GetExecutingAssembly().FullName);

            EmailComposeTask emailTask = new EmailComposeTask();
            
            emailTask.Subject = "Bug in " + assembly.Name + "("+ assembly.Version + ")";
            emailTask.To = "bugreport@appmaker.example";
            emailTask.Body = message + "\n\n" + details;

            // Show is queued on the UI dispatcher and runs after the current handler returns, not
            // inside this call.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                emailTask.Show();
            });
        }
    }


    /// <summary>
    /// Checks if a given string is an email.
    /// </summary>
    /// <param name="text">string to check</param>
    /// <returns>returns <c>true</c> if email, otherwise <c>false</c></returns>
    public static bool isEmail(string text)
    {
        Regex regex = new Regex(@"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
        return regex.IsMatch(text);
    }


    /// <summary>
    /// Checks if a given string is is a phone number (possibly internationally formated)
    /// </summary>
    /// <param name="text">string to check</param>
    public static bool isTelefon(string text)
    {
        // The whole string must match. It starts with +CC (2–4 digits), a bracketed 0-prefix, or a
        // 0-prefix followed by space, dash or slash, and ends in a digit. So "+49 30 1234567"
        // passes and "0301234" does not.
        Regex regex = new Regex(@"^((\+[0-9]{2,4}( [0-9]+? | ?\([0-9]+?\) ?))|(\(0[0-9 ]+?\) ?)|(0[0-9]+? ?( |-|\/) ?))[0-9]+?[0-9 \/-]*[0-9]$");
        return regex.IsMatch(text);
    }


    /// <summary>
    /// writes a setting to file
    /// </summary>
    /// <param name="filename">filename</param>
    /// <param name="content">content (usually only a single line of text)</param>
    public static void writeSetting(string filename, string content)
    {
        // FileMode.Create replaces any existing file, so each call keeps only the newest value.
        IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
        IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(filename,
                                                                             FileMode.Create,
                                                                             isolatedStorage);
        StreamWriter sw = new StreamWriter(fileStream);
        // readSetting returns only the first line, so content with line breaks is cut short on
        // read.
        sw.WriteLine(content);
        sw.Close();

    }

    /// <summary>
    /// reads a Setting from filestorage
    /// </summary>
    /// <param name="filename">filename</param>
    /// <param name="defContent">exception is thrown (e.g. file not found), defContent is returned instead</param>
    /// <returns>String contet of file</returns>
    public static String readSetting(string filename, string defContent)
    {
        IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
        StreamReader sr = null;
        try
        {
            sr = new StreamReader(new IsolatedStorageFileStream(filename,
                                                           FileMode.Open,
                                                           isolatedStorage));
            // An empty file gives null here, not defContent.
            string returnvalue = sr.ReadLine();
            sr.Close();
            return returnvalue;
        }
        catch
        {
            // Any failure, including a missing file, yields defContent.
            return defContent;
        }
    }

    /// <summary>
    /// deletes a filestore
    /// </summary>
    public static void deleteSetting(string filename)
    {
        IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
        try
        {

            // Any exception is swallowed, so callers get no sign whether a file was removed.
            isolatedStorage.DeleteFile(filename);
        }
        catch 
        { }

    }


}
