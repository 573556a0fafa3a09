// Stand-in for the instrument host framework: its catalog of localized messages. The stand-in has
// one language; a message is the words of its identifier.
using System;
using System.Text.RegularExpressions;

namespace Agilent.SA.Application
{
    public static class ApplicationResourceHelper
    {
        /// <summary>The message in the instrument's language.</summary>
        public static string GetMessage(Enum id)
        {
            return GetEnglishMessage(id);
        }

        /// <summary>The message in English: "Fft_Gate_Limit_Is_Disabled" reads "Fft Gate Limit Is Disabled".</summary>
        public static string GetEnglishMessage(Enum id)
        {
            string words = Regex.Replace(id.ToString().Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
            return Regex.Replace(words, " +", " ").Trim();
        }
    }
}
