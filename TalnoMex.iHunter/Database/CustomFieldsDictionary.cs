/*
 * Keeps a message's custom fields as string pairs in memory and mirrors them into the owning row's
 * CustomFields column as XML. The constructor parses the column once. Each call that changes the
 * pairs (indexer set, Add, Remove, Clear) rebuilds the whole XML from the in-memory dictionary and
 * stores it on the row. Reads never touch the row again, so a change made to the column by other
 * means after construction is not seen by this instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace TalnoMex.iHunter.Database
{
	/// <summary>
	/// The custom fields of a MessagesRow, read from its CustomFields column and written back to it
	/// on every change, as &lt;CustomFields&gt;&lt;Key&gt;Value&lt;/Key&gt;...&lt;/CustomFields&gt;.
	/// </summary>
	internal class CustomFieldsDictionary : IDictionary<string, string>
	{
		/// <summary>
		/// The row whose CustomFieldsXml is read in the constructor and overwritten by every Save.
		/// </summary>
		private readonly MasterDataSet.MessagesRow owner;
		private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public CustomFieldsDictionary(MasterDataSet.MessagesRow owner)
		{
			this.owner = owner;
			// A null or empty column gives an empty dictionary without parsing.
			if (string.IsNullOrEmpty(owner.CustomFieldsXml))
			{
				return;
			}
			XmlDocument document = new XmlDocument();
			document.LoadXml(owner.CustomFieldsXml);
			foreach (XmlElement element in document.DocumentElement.ChildNodes)
			{
				// Element names are encoded keys, so DecodeName restores them; if a name repeats,
				// the later element's text wins.
				fields[XmlConvert.DecodeName(element.LocalName)] = element.InnerText;
			}
		}

		/// <summary>
		/// Rewrites the column from scratch; after Clear it holds an empty CustomFields element,
		/// not null. A key such as "Due date" is not a valid XML name, so EncodeLocalName writes it
		/// as Due_x0020_date.
		/// </summary>
		private void Save()
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("CustomFields");
			document.AppendChild(root);
			foreach (KeyValuePair<string, string> field in fields)
			{
				XmlElement element = document.CreateElement(XmlConvert.EncodeLocalName(field.Key));
				element.InnerText = field.Value;
				root.AppendChild(element);
			}
			owner.CustomFieldsXml = document.OuterXml;
		}

		public string this[string key]
		{
			get { return fields[key]; }
			set { fields[key] = value; Save(); }
		}

		public ICollection<string> Keys
		{
			get { return fields.Keys; }
		}

		public ICollection<string> Values
		{
			get { return fields.Values; }
		}

		public int Count
		{
			get { return fields.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(string key, string value)
		{
			// Dictionary.Add throws on a duplicate key before Save runs, so the column is left as
			// it was.
			fields.Add(key, value);
			Save();
		}

		public void Add(KeyValuePair<string, string> item)
		{
			Add(item.Key, item.Value);
		}

		public void Clear()
		{
			fields.Clear();
			Save();
		}

		public bool Contains(KeyValuePair<string, string> item)
		{
			return ((ICollection<KeyValuePair<string, string>>)fields).Contains(item);
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, string>>)fields).CopyTo(array, arrayIndex);
		}

		public bool Remove(string key)
		{
			bool removed = fields.Remove(key);
			// Saves even when the key was absent and nothing changed.
			Save();
			return removed;
		}

		public bool Remove(KeyValuePair<string, string> item)
		{
			// Removes only when both key and value match the stored pair.
			return Contains(item) && Remove(item.Key);
		}

		public bool TryGetValue(string key, out string value)
		{
			return fields.TryGetValue(key, out value);
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return fields.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
