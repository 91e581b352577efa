// Stand-in for IIS's metabase as System.DirectoryServices reaches it through the IIS:// provider,
// which Mono does not have. One XML file holds the tree: the path in the environment variable
// IIS_METABASE, else MetaBase.xml in the AppDomain's base directory. A missing file starts as a
// fresh IIS: site 1 "Default Web Site" with its ROOT. Names match case-insensitively, as in IIS.
using System.Collections;
using System.IO;
using System.Xml;

namespace System.DirectoryServices
{
	public class DirectoryEntry : IDisposable
	{
		const string freshMetaBase = "<MetaBase><node name=\"W3SVC\" class=\"IIsWebService\">"
			+ "<node name=\"1\" class=\"IIsWebServer\"><property name=\"ServerComment\">Default Web Site</property>"
			+ "<node name=\"ROOT\" class=\"IIsWebVirtualDir\" /></node></node>"
			+ "<node name=\"Schema\" class=\"IIsSchema\"><node name=\"AppIsolated\" class=\"IIsProperty\">"
			+ "<property name=\"Syntax\">Integer</property></node></node></MetaBase>";

		internal readonly string file;
		internal readonly XmlElement node;

		internal DirectoryEntry(string file , XmlElement node)
		{
			this.file = file;
			this.node = node;
		}

		public DirectoryEntry(string path)
		{
			file = Environment.GetEnvironmentVariable("IIS_METABASE");
			if(file == null || file.Length == 0)
				file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory , "MetaBase.xml");
			XmlDocument doc = new XmlDocument();
			if(File.Exists(file))
				doc.Load(file);
			else
				doc.LoadXml(freshMetaBase);

			// IIS://server/W3SVC/1/Root: the server name is skipped, each following part names a child.
			node = doc.DocumentElement;
			string[] parts = path.Substring("IIS://".Length).Split('/');
			for(int i = 1 ; i < parts.Length ; i++) {
				ArrayList found = ChildElements(node , "node" , parts[i]);
				if(found.Count == 0)
					throw new DirectoryNotFoundException("The metabase path is not found: " + path);
				node = (XmlElement)found[0];
			}
		}

		/// <summary>
		/// The child elements of one kind ("node" or "property"); a null name takes them all.
		/// </summary>
		internal static ArrayList ChildElements(XmlElement parent , string kind , string name)
		{
			ArrayList list = new ArrayList();
			foreach(XmlNode child in parent.ChildNodes) {
				if(child.LocalName == kind && (name == null || string.Equals(((XmlElement)child).GetAttribute("name") , name , StringComparison.OrdinalIgnoreCase)))
					list.Add(child);
			}
			return list;
		}

		public string Name
		{
			get { return node.GetAttribute("name"); }
		}

		public string SchemaClassName
		{
			get { return node.GetAttribute("class"); }
		}

		public PropertyCollection Properties
		{
			get { return new PropertyCollection(node); }
		}

		public DirectoryEntries Children
		{
			get { return new DirectoryEntries(this); }
		}

		public void CommitChanges()
		{
			node.OwnerDocument.Save(file);
		}

		/// <summary>
		/// Delete(class, name) removes a child entry; AppCreate(flag) marks this entry as an
		/// application root. Both are saved at once, as IIS does.
		/// </summary>
		public object Invoke(string methodName , params object[] args)
		{
			if(methodName == "Delete") {
				foreach(XmlElement child in ChildElements(node , "node" , (string)args[1]))
					node.RemoveChild(child);
			} else if(methodName == "AppCreate") {
				string appRoot = "";
				for(XmlElement e = node ; e != node.OwnerDocument.DocumentElement ; e = (XmlElement)e.ParentNode)
					appRoot = "/" + e.GetAttribute("name") + appRoot;
				Properties["AppRoot"][0] = "/LM" + appRoot;
			} else {
				throw new NotSupportedException(methodName);
			}
			CommitChanges();
			return null;
		}

		public void Dispose()
		{
		}
	}

	public class DirectoryEntries : IEnumerable
	{
		private readonly DirectoryEntry parent;

		internal DirectoryEntries(DirectoryEntry parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// The new entry is in the tree at once and saved with the next CommitChanges.
		/// </summary>
		public DirectoryEntry Add(string name , string schemaClassName)
		{
			XmlElement child = parent.node.OwnerDocument.CreateElement("node");
			child.SetAttribute("name" , name);
			child.SetAttribute("class" , schemaClassName);
			parent.node.AppendChild(child);
			return new DirectoryEntry(parent.file , child);
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList entries = new ArrayList();
			foreach(XmlElement child in DirectoryEntry.ChildElements(parent.node , "node" , null))
				entries.Add(new DirectoryEntry(parent.file , child));
			return entries.GetEnumerator();
		}
	}

	public class PropertyCollection
	{
		private readonly XmlElement node;

		internal PropertyCollection(XmlElement node)
		{
			this.node = node;
		}

		public PropertyValueCollection this[string propertyName]
		{
			get { return new PropertyValueCollection(node , propertyName); }
		}
	}

	/// <summary>
	/// The values of one property, each held as the text of a property element.
	/// </summary>
	public class PropertyValueCollection
	{
		private readonly XmlElement node;
		private readonly string name;

		internal PropertyValueCollection(XmlElement node , string name)
		{
			this.node = node;
			this.name = name;
		}

		public object this[int index]
		{
			get { return ((XmlElement)DirectoryEntry.ChildElements(node , "property" , name)[index]).InnerText; }
			set {
				ArrayList values = DirectoryEntry.ChildElements(node , "property" , name);
				if(index < values.Count)
					((XmlElement)values[index]).InnerText = value.ToString();
				else
					Add(value);
			}
		}

		/// <summary>
		/// Null with no value, the value itself with one, else all of them in an array.
		/// </summary>
		public object Value
		{
			get {
				ArrayList values = DirectoryEntry.ChildElements(node , "property" , name);
				if(values.Count == 0)
					return null;
				if(values.Count == 1)
					return ((XmlElement)values[0]).InnerText;
				object[] texts = new object[values.Count];
				for(int i = 0 ; i < values.Count ; i++)
					texts[i] = ((XmlElement)values[i]).InnerText;
				return texts;
			}
		}

		public int Add(object value)
		{
			XmlElement property = node.OwnerDocument.CreateElement("property");
			property.SetAttribute("name" , name);
			property.InnerText = value.ToString();
			node.AppendChild(property);
			return DirectoryEntry.ChildElements(node , "property" , name).Count - 1;
		}
	}
}
