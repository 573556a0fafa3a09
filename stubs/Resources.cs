// Stand-in for the instrument host framework: its catalog of localized messages. The stand-in has
// one language; a message is the words of its identifier, unless the catalog words it itself.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Agilent.SA.Application.ResourceCatalog.files.Common;

namespace Agilent.SA.Application
{
    public static class ApplicationResourceHelper
    {
        /// <summary>Messages whose identifier does not read as their words.</summary>
        static readonly Dictionary<Enum, string> _worded = new Dictionary<Enum, string>
        {
            { CommonResources.SDKModeDefaults, "Restore Mode Defaults" },
            { CommonResources.SDKNoModeDefaults, "This mode has no defaults to restore" },
        };

        /// <summary>The message in the instrument's language.</summary>
        public static string GetMessage(Enum id)
        {
            return GetEnglishMessage(id);
        }

        /// <summary>The message in English: "Fft_Gate_Limit_Is_Disabled" reads "Fft Gate Limit Is Disabled".</summary>
        public static string GetEnglishMessage(Enum id)
        {
            string text;
            if (_worded.TryGetValue(id, out text))
                return text;
            string words = Regex.Replace(id.ToString().Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
            return Regex.Replace(words, " +", " ").Trim();
        }
    }
}
