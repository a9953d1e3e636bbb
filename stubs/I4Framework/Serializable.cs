// Stand-in for the host framework's serializable types (I4Framework.Serializable), not the framework itself.
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace I4Framework
{
    public static class Serializable
    {
        /// <summary>
        /// A dictionary kept as XML: &lt;root&gt;&lt;property key="k" value="v"/&gt;...&lt;/root&gt;, the form of
        /// update.xml and AppInfo.xml.
        /// </summary>
        public class Property<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
        {
            public XmlSchema GetSchema() { return null; }

            public void ReadXml(XmlReader reader)
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.Name != "property")
                        continue;
                    string key = reader.GetAttribute("key");
                    string value = reader.GetAttribute("value");
                    if (key == null)
                        continue;
                    this[(TKey)System.Convert.ChangeType(key, typeof(TKey))] = (TValue)System.Convert.ChangeType(value ?? "", typeof(TValue));
                }
            }

            public void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("root");
                foreach (KeyValuePair<TKey, TValue> pair in this)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("key", System.Convert.ToString(pair.Key));
                    writer.WriteAttributeString("value", System.Convert.ToString(pair.Value));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }
}
