/*
 * Holds the two installation paths that Settings.LoadInstance reads from an XML file through
 * XmlSerializer, which maps each property to the element named in its XmlElement attribute. The
 * ISerializable constructor and GetObjectData are a separate route for formatter-based
 * serialization.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    [Serializable()]
    public class SettingsSetup : ISerializable
    {
        [XmlElement("PathSage50Terminal")]
        public string PathSage50Terminal { get; set; }

        [XmlElement("PathSage50Server")]
        public string PathSage50Server { get; set; }

        public SettingsSetup()
        {

        }

        protected SettingsSetup(SerializationInfo info, StreamingContext context)
        {
            // A stored null or empty value is skipped, which leaves the property null.
            if (!String.IsNullOrEmpty((String)info.GetValue("PathSage50Terminal", typeof(string))))
            {
                this.PathSage50Terminal = (String)info.GetValue("PathSage50Terminal", typeof(string));
            }

            if (!String.IsNullOrEmpty((String)info.GetValue("PathSage50Server", typeof(string))))
            {
                this.PathSage50Server = (String)info.GetValue("PathSage50Server", typeof(string));
            }
        }

        /// <summary>
        /// Writes both values even when null, under the same keys the constructor reads back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PathSage50Terminal", this.PathSage50Terminal);
            info.AddValue("PathSage50Server", this.PathSage50Server);
        }
   }
}
