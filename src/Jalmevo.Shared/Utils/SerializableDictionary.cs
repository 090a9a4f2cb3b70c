/*
 * A Dictionary that implements IXmlSerializable by hand. It writes each entry as an item element
 * holding a key element and a value element, each filled by an XmlSerializer for the key or value
 * type. ReadXml consumes exactly that layout and adds the entries to whatever the dictionary
 * already holds, so a duplicate key makes Add throw.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Jalmevo.Shared.Utils
{
	/// <summary>
	/// Сериализуемый Dictionary.
	/// </summary>
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>
		: Dictionary<TKey, TValue>, IXmlSerializable
	{
        /// <summary>
        /// Static, so one serializer pair is built per closed generic type and shared by every
        /// instance.
        /// </summary>
        private static XmlSerializer _keySerializer = new XmlSerializer(typeof(TKey));
        private static XmlSerializer _valueSerializer = new XmlSerializer(typeof(TValue));

	    public XmlSchema GetSchema()
        {
            return null;
        }

		public void ReadXml(XmlReader reader)
		{
			// An empty wrapper element has no end tag, so once the reader steps past it there is
			// nothing left to read.
			var wasEmpty = reader.IsEmptyElement;
			reader.Read();

			if (wasEmpty)
				return;

			while ( reader.NodeType != XmlNodeType.EndElement ) {

                reader.ReadStartElement("item");
				
                reader.ReadStartElement("key");
				var key = (TKey)_keySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement("value");
				var value = (TValue)_valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				
                Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

	    public void WriteXml(XmlWriter writer)
		{
			foreach (TKey key in Keys) {

				writer.WriteStartElement("item");

				writer.WriteStartElement("key");
                _keySerializer.Serialize(writer, key);
				writer.WriteEndElement();

				writer.WriteStartElement("value");
				var value = this[key];
                _valueSerializer.Serialize(writer, value);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
        }
	}
}
