/*
 * Declares an exception that carries base.js script text in its settable BaseJs property,
 * alongside standard exception data.
 */
using ValriNo;
using HtmlAgilityPack;
using Jint;
using Jint.Runtime.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using ValriNoSDK;

namespace SupportedSite.YoutubeParsers
{
    public class DecipherExtractException : Exception
    {
        /// <summary>
        ///  base.js content
        /// </summary>
        public string BaseJs { get; set; }
    }
}
