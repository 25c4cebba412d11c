/*
 * Turns DASH manifest XML into an Interface.DashManifest. The document must have an MPD root with
 * at least one child, and the root's inner markup is deserialized as an Interface.Period. Blank
 * input, another root, or a failed deserialization gives null.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SupportedSite.YoutubeParsers
{
    public class DashManifestParser
    {
        public Interface.DashManifest Parse(string manifestContent)
        {
            if (string.IsNullOrWhiteSpace(manifestContent))
            {
                return null;
            }

            var xml = new System.Xml.XmlDocument();
            // Referenced external resources are not resolved during loading.
            xml.XmlResolver = null;
            // Malformed XML throws here rather than returning null, because this call is outside
            // the try block below.
            xml.LoadXml(manifestContent);

            if (xml.DocumentElement != null && xml.DocumentElement.Name == "MPD" && xml.DocumentElement.FirstChild != null)
            {
                var rootXml = xml.DocumentElement.FirstChild;

                var serializer = new XmlSerializer(typeof(Interface.Period));
                using (System.IO.TextReader sr = new System.IO.StringReader(xml.DocumentElement.InnerXml))
                {
                    using (var reader = new System.Xml.XmlTextReader(sr))
                    {
                        // Element names are read without namespace processing.
                        reader.Namespaces = false;
                        try
                        {
                            return new Interface.DashManifest(serializer.Deserialize(reader) as Interface.Period);
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                }
            }
            return null;
            
        }
    }
}
