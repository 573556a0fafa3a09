// Stand-in for the instrument host framework: its folders for saved files and its exception
// log.
using System;
using System.IO;

namespace Agilent.SA.Utils
{
    public static class SaveRecallHelper
    {
        /// <summary>The user's own folder (on Linux, the home folder).</summary>
        public static string GetPersonalFolder()
        {
            return GetPersonalFolder(Environment.SpecialFolderOption.Create);
        }

        public static string GetPersonalFolder(Environment.SpecialFolderOption option)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal, option);
        }

        /// <summary>Where a mode's states are saved: &lt;personal&gt;/&lt;mode&gt;/state.</summary>
        public static string GetStateDefaultDirectory(string scpiName)
        {
            return Path.Combine(GetPersonalFolder(), scpiName, "state");
        }

        /// <summary>The name of the power-on file that an older release of a mode saved.</summary>
        public static string GetBwcPonPersistentFile(string appName)
        {
            return appName + "PonPersistent.state";
        }

        /// <summary>The name of the power-on file.</summary>
        public static string PonPersistentFile { get { return "PonPersistent.state"; } }
    }
}

namespace Agilent.SA.Diagnostics
{
    /// <summary>Writes exceptions that the program handled to the standard error stream.</summary>
    public class MessageLogger
    {
        static readonly MessageLogger _instance = new MessageLogger();

        public static MessageLogger Instance { get { return _instance; } }

        public void PublishException(string context, Exception ex)
        {
            Console.Error.WriteLine(context + ": " + ex);
        }
    }
}
