/*
 * Keeps a settings file as an XML document held in memory. The constructor loads the file or, when
 * allowed, builds an empty one, and Settings hands out Setting objects by key. Each Setting
 * searches the Setting elements under the root by their Name attribute on every read or write.
 * Changes go into the shared document and reach disk only when Save is called.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace USBpm
{
    /// <summary>
    /// A flat key/value settings file: one element per key under the root element.
    /// </summary>
    public class Xmlconfig
    {
        private XmlDocument doc = new XmlDocument();

        /// <summary>
        /// Loads the file; when it is missing or unreadable, create false throws and create true
        /// starts an empty document.
        /// </summary>
        public Xmlconfig(string file, bool create)
        {
            try
            {
                this.doc.Load(file);
            }
            catch (Exception)
            {
                if (!create)
                {
                    throw;
                }
                this.doc = new XmlDocument();
                // Find searches this root element and appends to it, so a new document needs it.
                // Without it, DocumentElement would be null.
                this.doc.AppendChild(this.doc.CreateElement("Settings"));
            }
            this.Settings = new SettingsList(this.doc);
        }

        public SettingsList Settings { get; private set; }

        public void Save(string file)
        {
            this.doc.Save(file);
        }

        public class SettingsList
        {
            private XmlDocument doc;

            public SettingsList(XmlDocument doc)
            {
                this.doc = doc;
            }

            public Setting this[string key]
            {
                // Each lookup builds a new Setting and nothing is cached. Two lookups of one key
                // still reach the same element through the shared document.
                get { return new Setting(this.doc, key); }
            }
        }

        /// <summary>
        /// One key. Reading a key the file lacks gives a null Value, and intValue throws;
        /// writing creates it.
        /// </summary>
        public class Setting
        {
            private XmlDocument doc;
            private string key;

            public Setting(XmlDocument doc, string key)
            {
                this.doc = doc;
                this.key = key;
            }

            private XmlElement Find(bool create)
            {
                foreach (XmlElement el in this.doc.DocumentElement.GetElementsByTagName("Setting"))
                {
                    // The first element whose Name matches wins, and later duplicates are never
                    // read or written. The comparison is exact and case-sensitive.
                    if (el.GetAttribute("Name") == this.key)
                    {
                        return el;
                    }
                }
                if (!create)
                {
                    return null;
                }
                // Only a write reaches this point, so reading a missing key leaves the document
                // unchanged.
                XmlElement node = this.doc.CreateElement("Setting");
                node.SetAttribute("Name", this.key);
                this.doc.DocumentElement.AppendChild(node);
                return node;
            }

            public string Value
            {
                get
                {
                    XmlElement el = this.Find(false);
                    return el == null ? null : el.InnerText;
                }
                set
                {
                    this.Find(true).InnerText = value;
                }
            }

            public int intValue
            {
                // Stored text "42" gives 42. The text "4.2" or a missing key (null Value) makes
                // int.Parse throw.
                get { return int.Parse(this.Value, CultureInfo.InvariantCulture); }
                set { this.Value = value.ToString(CultureInfo.InvariantCulture); }
            }
        }
    }
}
