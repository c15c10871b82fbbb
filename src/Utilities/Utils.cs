/*
 * Turns a language XML stream into an Id-to-text dictionary and exposes the app's UI strings as
 * static properties. LanguageParser.ParseLanguageXML builds the map. MultiLanguage.init copies
 * each string out of App.LanguageInfo by a key equal to the property's name, so it must run after
 * App.LanguageInfo is set. The properties keep the old text until init runs again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;





namespace GarneVel.CleanYourDevice.Utilities
{
    public class LanguageParser
    {

        /// <summary>
        /// Reads String elements under a root LocalInfo element and keeps those with both an Id and
        /// a value attribute, matched case-sensitively; elements lacking either are skipped. For
        /// &lt;LocalInfo&gt;&lt;String Id="Exit" value="Quit"/&gt;&lt;/LocalInfo&gt; the result is
        /// {Exit: Quit}. Malformed XML or a repeated Id throws out of the method, since
        /// Dictionary.Add rejects duplicate keys and nothing is caught.
        /// </summary>
        public static Dictionary<string, string> ParseLanguageXML(Stream fileStream)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(fileStream);
            XmlNodeList nodelist = xdoc.SelectNodes("LocalInfo/String");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (XmlNode item in nodelist)
            {
                if (item != null)
                {
                    XmlAttribute xmlIdAttribute = null;
                    XmlAttribute xmlvalueAttribute = null;
                    if (item.Attributes != null &&
                        item.Attributes.Cast<XmlAttribute>().Select(x => x.Name).Contains("Id")
                        && item.Attributes["Id"] != null)
                    {
                        xmlIdAttribute = item.Attributes["Id"];
                    }

                    if (item.Attributes != null &&
                        item.Attributes.Cast<XmlAttribute>().Select(x => x.Name).Contains("value")
                        && item.Attributes["value"] != null)
                    {
                        xmlvalueAttribute = item.Attributes["value"];
                    }

                    // An empty value attribute still adds an entry whose text is empty.
                    if (xmlIdAttribute != null && xmlvalueAttribute != null)
                        dictionary.Add(xmlIdAttribute.Value, xmlvalueAttribute.Value);
                }
            }

            return dictionary;
        }
    }


    /// <summary>
    /// Static properties set only through init, so they hold the strings from the last init call,
    /// or null before the first.
    /// </summary>
    internal class MultiLanguage
    {
        public static String TxtClose { get; private set; }
        public static String HomepageLeftLaptoptext { get; private set; }
        public static String TxtMinute { get; private set; }
        public static String TxtMinutes { get; private set; }
        public static String TxtVisist { get; private set; }
        public static String CleaningpageTitle { get; private set; }
        public static String TxtTimeRemaining { get; private set; }
        public static String TxtClick { get; private set; }
        public static String TxtClickUntilPage { get; private set; }
        public static String CleaningCompletePageTitle { get; private set; }
        public static String CleaningCompletePagePopupDesc { get; private set; }
        public static String CleaningCompletePagePopupDesc2 { get; private set; }
        public static String Exit { get; private set; }
        public static String RateLimingPopupTitle { get; private set; }
        public static String RateLimingPopupDesc1 { get; private set; }
        public static String RateLimingPopupDesc2 { get; private set; }
        public static String RateLimingPopupOk { get; private set; }
        public static String CleanYourDevice { get; private set; }
        public static String InputUnlockedDialog { get; private set; }
        public static String RateLimitingDialog { get; private set; }

        /// <summary>
        /// Creating an instance just reruns the static init, refreshing every property.
        /// </summary>
        public MultiLanguage()
        {
            init();
        }

        public static void init()
        {
            // Each key matches its property name, so a new string needs both a property and a line
            // here with the same key.
            TxtClose = App.LanguageInfo["TxtClose"];
            HomepageLeftLaptoptext = App.LanguageInfo["HomepageLeftLaptoptext"];
            TxtMinute = App.LanguageInfo["TxtMinute"];
            TxtMinutes = App.LanguageInfo["TxtMinutes"];
            TxtVisist = App.LanguageInfo["TxtVisist"];
            CleaningpageTitle = App.LanguageInfo["CleaningpageTitle"];
            TxtTimeRemaining = App.LanguageInfo["TxtTimeRemaining"];
            TxtClick = App.LanguageInfo["TxtClick"];
            TxtClickUntilPage = App.LanguageInfo["TxtClickUntilPage"];
            CleaningCompletePageTitle = App.LanguageInfo["CleaningCompletePageTitle"];
            CleaningCompletePagePopupDesc = App.LanguageInfo["CleaningCompletePagePopupDesc"];
            CleaningCompletePagePopupDesc2 = App.LanguageInfo["CleaningCompletePagePopupDesc2"];
            Exit = App.LanguageInfo["Exit"];
            RateLimingPopupTitle = App.LanguageInfo["RateLimingPopupTitle"];
            RateLimingPopupDesc1 = App.LanguageInfo["RateLimingPopupDesc1"];
            RateLimingPopupDesc2 = App.LanguageInfo["RateLimingPopupDesc2"];
            RateLimingPopupOk = App.LanguageInfo["RateLimingPopupOk"];
            CleanYourDevice = App.LanguageInfo["CleanYourDevice"];
            InputUnlockedDialog = App.LanguageInfo["InputUnlockedDialog"];
            RateLimitingDialog = App.LanguageInfo["RateLimitingDialog"];

        }

    }
}
