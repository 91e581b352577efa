/*
 * Keeps the registry of managed sites in SiteList.xml as an in-memory list of two entry kinds:
 * virtual directories and virtual web sites. The constructor loads the file if it exists. The add,
 * delete and ID methods then change the list only in memory, until Update writes the whole list
 * back. Update first writes to a temporary file, and only then rotates the previous file to .bak
 * and moves the temporary file into place.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Web;

namespace MagSiteManLib
{
	/// <summary>
	/// SiteList の概要の説明です。
	/// </summary>
	public class SiteList
	{
		const string xmlns = @"http://www.magsiteman.example/ns/magsiteman1/sitelist";
		const string filename = "SiteList.xml";

		private string fullpath;
		/// <summary>
		/// Holds VirtualDirectoryInfo and VirtualWebSiteInfo objects in file order, then in order
		/// of addition.
		/// </summary>
		private ArrayList list = new ArrayList();


		public SiteList(string directory)
		{
			fullpath = Path.Combine(directory,filename);
			try {
				//XmlDocumentを作成する
				XmlDocument myXmlDocument = new XmlDocument();
				myXmlDocument.XmlResolver = null;
				using(Stream fileReader = new FileStream(fullpath ,FileMode.Open ,FileAccess.Read))
				{
					//Xmlファイルを読み込む
					myXmlDocument.Load(fileReader);

					//名前空間マネージャを用意する
					XmlNamespaceManager nsmgr = new XmlNamespaceManager( myXmlDocument.NameTable );
					//名前空間にプレフィックス"p"を設定する
					nsmgr.AddNamespace( "p", xmlns);

					//siteID属性を持つ子要素をすべて選択する
					foreach(XmlNode virtualNode in myXmlDocument.DocumentElement.SelectNodes("p:*[@siteID]",nsmgr)){
						if(virtualNode.LocalName == "virtualDirectory") {
							VirtualDirectoryInfo vdi = new VirtualDirectoryInfo();
							// The attribute is written without a namespace, so an unprefixed
							// "@siteID" finds it.
							vdi.SiteID = safeGetInnerText(nsmgr , virtualNode , "@siteID");
							vdi.TargetWebSite = safeGetInnerText(nsmgr , virtualNode , "p:targetWebSite");
							vdi.DirectoryAlias = safeGetInnerText(nsmgr , virtualNode , "p:directoryAlias");
							list.Add( vdi );
						}else if(virtualNode.LocalName == "virtualWebSite") {
							VirtualWebSiteInfo vsi = new VirtualWebSiteInfo();
							vsi.SiteID = safeGetInnerText(nsmgr , virtualNode , "@siteID");
							vsi.HostHeader = safeGetInnerText(nsmgr , virtualNode , "p:hostHeader");
							vsi.PortNumber = safeGetInnerText(nsmgr , virtualNode , "p:portNumber");
							vsi.SiteNumber = safeGetInnerText(nsmgr , virtualNode , "p:siteNumber");
							list.Add( vsi );
						}
					}
					return;
				}

			}catch(FileNotFoundException ) {
				// The exception is thrown before anything is added, so a missing file simply
				// leaves the list empty.
				list.Clear();
			}


		}

		/// <summary>
		/// Returns the first match of an XPath relative to the node, or null, so a missing child
		/// element leaves its field null.
		/// </summary>
		private string safeGetInnerText(XmlNamespaceManager nsmgr , XmlNode parent , string elementName)
		{
			XmlNodeList nodeList = parent.SelectNodes(elementName , nsmgr);
			if(nodeList.Count == 0)
				return null;

			return nodeList[0].InnerText;
		}

		public SiteList() : this(HttpRuntime.AppDomainAppPath)
		{
		}

		public ArrayList GetList()
		{
			// Returns the live list rather than a copy, so changes made through it are what Update
			// writes.
			return list;
		}
		public class VirtualInfo
		{
			public string SiteID;
		}

		public class VirtualDirectoryInfo : VirtualInfo {
			public string TargetWebSite;
			public string DirectoryAlias;
		}

		public class VirtualWebSiteInfo : VirtualInfo {
			public string HostHeader;
			public string PortNumber;
			public string SiteNumber;
		}

		public bool IsSiteID(string siteID)
		{
			foreach(VirtualInfo i in list) {
				// The comparison ignores case, so "MagSite0001" and "magsite0001" count as the
				// same ID.
				if(i.SiteID.ToLower() == siteID.ToLower()){
					return true;
				}
			}
			return false;
		}

		public string GetNewSiteID()
		{
			for(int count = 1 ; ; count++) {
				// With magSite0001 and magSite0002 taken, this returns magSite0003; the padding
				// fixes four digits, and IDs past 9999 grow to five.
				string siteID=string.Format("magSite{0:0000}" , count);
				if(!IsSiteID(siteID))
					return siteID;
			}
		}

		/// <summary>
		/// No duplicate check is done here; callers use IsSiteID first if IDs must be unique.
		/// </summary>
		public void AddVirtualDirectory(string siteID , string targetWebSite , string directoryAlias)
		{
			VirtualDirectoryInfo vdi = new VirtualDirectoryInfo();
			vdi.SiteID = siteID;
			vdi.TargetWebSite = targetWebSite;
			vdi.DirectoryAlias = directoryAlias;

			list.Add(vdi);
		}

		public void AddVirtualWebSite(string siteID , string hostHeader , string portNumber , string siteNumber)
		{
			VirtualWebSiteInfo vsi = new VirtualWebSiteInfo();
			vsi.SiteID = siteID;
			vsi.HostHeader = hostHeader;
			vsi.PortNumber = portNumber;
			vsi.SiteNumber = siteNumber;
			list.Add(vsi);
		}

		public void Delete(string siteID)
		{
			foreach(VirtualInfo i in list) {
				if(i.SiteID.ToLower() == siteID.ToLower()){
					// Only the first matching entry is removed; the break is required because
					// changing an ArrayList invalidates its running enumerator.
					list.Remove(i);
					break;
				}
			}
		}

		public void Update()
		{
			// The temporary and backup files sit beside SiteList.xml with only the extension
			// changed.
			string tmpFilename = Path.ChangeExtension(fullpath , ".$$$");
			string bakFilename = Path.ChangeExtension(fullpath , ".bak");
			
			XmlTextWriter xml = new XmlTextWriter(tmpFilename , Encoding.UTF8);
			try {
				//xmlを開始します。
				xml.WriteStartDocument();
							
				//要素を開始します。
				xml.WriteStartElement("siteList" , xmlns);

				foreach(VirtualInfo vi in list) {
					// Any entry that is not a VirtualDirectoryInfo is cast to VirtualWebSiteInfo.
					if(vi is VirtualDirectoryInfo) {
						xml.WriteStartElement("virtualDirectory" , xmlns);
						xml.WriteAttributeString("siteID" , vi.SiteID);
						xml.WriteElementString("targetWebSite" , xmlns , ((VirtualDirectoryInfo)vi).TargetWebSite);
						xml.WriteElementString("directoryAlias" , xmlns , ((VirtualDirectoryInfo)vi).DirectoryAlias);
					}else{
						xml.WriteStartElement("virtualWebSite" , xmlns);
						xml.WriteAttributeString("siteID" , vi.SiteID);
						xml.WriteElementString("hostHeader" , xmlns , ((VirtualWebSiteInfo)vi).HostHeader);
						xml.WriteElementString("portNumber" , xmlns , ((VirtualWebSiteInfo)vi).PortNumber);
						xml.WriteElementString("siteNumber" , xmlns , ((VirtualWebSiteInfo)vi).SiteNumber);
					}
					// Closes the virtualDirectory or virtualWebSite element opened in either
					// branch.
					xml.WriteEndElement();
				}
				//要素を終了します。
				xml.WriteEndElement();
				//xmlを終了します。
				xml.WriteEndDocument();
			} finally {
				//ファイルをcloseする
				xml.Close();
			}

			// If writing fails, the exception skips this block, so the old file stays intact and
			// only the .$$$ file is left.
			if(File.Exists(fullpath))
			{
				// File.Move fails when its destination exists, so the old backup is deleted first;
				// deleting a file that is not there does not throw.
				File.Delete(bakFilename);
				File.Move(fullpath , bakFilename);
			}

			File.Move(tmpFilename , fullpath);
		}

	}
}
