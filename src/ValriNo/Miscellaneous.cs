using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace ValriNo.Miscellaneous
{
    public static class Misc
    {
        /// <summary>
        /// Sets result to the text between the first begin marker and the end marker after it.
        /// When either marker is absent result keeps its value and false is returned.
        /// </summary>
        public static bool getHtmlElement(string src, string begin, string end, ref string result)
        {
            int start = src.IndexOf(begin, StringComparison.Ordinal);
            if (start < 0)
            {
                return false;
            }
            start += begin.Length;
            int stop = src.IndexOf(end, start, StringComparison.Ordinal);
            if (stop < 0)
            {
                return false;
            }
            result = src.Substring(start, stop - start);
            return true;
        }

        /// <summary>
        /// Reads the XML at url and puts into map the named attributes of the first element called
        /// tag. False when the address cannot be read or holds no such element.
        /// </summary>
        public static bool parseXML(string url, string tag, List<string> keys, ref Hashtable map)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(HTTPOperations.Instance.RequestSource(url));
            }
            catch (Exception)
            {
                return false;
            }

            XmlElement row = document.GetElementsByTagName(tag)[0] as XmlElement;
            if (row == null)
            {
                return false;
            }
            foreach (string key in keys)
            {
                if (row.HasAttribute(key))
                {
                    map[key] = row.GetAttribute(key);
                }
            }
            return true;
        }
    }

    public static class HexOperations
    {
        /// <summary>
        /// Decodes percent-encoded UTF-8 text into result; false when text is null.
        /// </summary>
        public static bool fromUTF8toString(string text, ref string result)
        {
            if (text == null)
            {
                return false;
            }
            result = Uri.UnescapeDataString(text);
            return true;
        }
    }

    public static class DurationExtensions
    {
        /// <summary>
        /// Seconds in a duration written as "ss", "mm:ss" or "hh:mm:ss"; null or empty gives 0.
        /// </summary>
        public static long TotalSeconds(this string text)
        {
            long seconds = 0;
            if (String.IsNullOrEmpty(text))
            {
                return seconds;
            }
            foreach (string part in text.Split(':'))
            {
                seconds = seconds * 60 + Int64.Parse(part);
            }
            return seconds;
        }
    }
}
