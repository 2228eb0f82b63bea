/*
 * Reads the kiosk's settings from settings.xml beside the executable. A setting is named by its
 * slash path under the root element, such as "General/Prefixes/prefix0/Database"; a missing
 * element gives the caller's default.
 */
using System;
using System.IO;
using System.Xml;

namespace XMLsettings
{
    public class Settings
    {
        private XmlDocument document = new XmlDocument();

        public Settings()
        {
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"));
        }

        public string GetSetting(string path, string defaultValue)
        {
            XmlNode node = document.DocumentElement.SelectSingleNode(path);
            return node == null ? defaultValue : node.InnerText;
        }

        public int GetSetting(string path, int defaultValue)
        {
            int value;
            return int.TryParse(GetSetting(path, ""), out value) ? value : defaultValue;
        }
    }
}
