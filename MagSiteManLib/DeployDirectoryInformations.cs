/*
 * Reads and writes DirectoryInformations.xml in a given directory, which holds two settings: a
 * data root path and a distribution host URL. The constructor loads the file once into the public
 * fields, and remembers the path so that Update can later overwrite the whole file from the
 * current field values. If the file is missing, the fields stay null and IsInitialized reports
 * false.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Web;

namespace MagSiteManLib
{
	/// <summary>
	/// DeployDirectoryInformations の概要の説明です。
	/// </summary>
	public class DeployDirectoryInformations
	{
		const string xmlns = @"http://www.magsiteman.example/ns/magsiteman1/dirinfo";
		const string filename = "DirectoryInformations.xml";

		public string MagSiteManDataRoot;
		public string MagSiteDistHostURL;


		private string fullpath;
		
		private string safeGetInnerText(XmlDocument doc , string elementName)
		{
			// Matches by local name and namespace anywhere in the document; the first match wins,
			// and a missing element yields null.
			XmlNodeList nodeList = doc.GetElementsByTagName(elementName , xmlns);
			if(nodeList.Count == 0)
				return null;

			return nodeList[0].InnerText;
		}

		public bool IsInitialized
		{
			get{
				// Both values must be non-null and non-empty for the settings to count as present.
				return (MagSiteManDataRoot != null && MagSiteManDataRoot.Length > 0 && MagSiteDistHostURL != null && MagSiteDistHostURL.Length > 0);
			}
		}


		public void Update()
		{
			// Opening the writer on a path replaces any existing file outright.
			XmlTextWriter xml = new XmlTextWriter(fullpath , Encoding.UTF8);
			try {
				//xmlを開始します。
				xml.WriteStartDocument();
							
				//要素を開始します。
				xml.WriteStartElement("deployDirectoryInformations" , xmlns);

				xml.WriteElementString("documentRoot" , xmlns , MagSiteManDataRoot);
				xml.WriteElementString("distributionHostURL" , xmlns , MagSiteDistHostURL);

				//要素を終了します。
				xml.WriteEndElement();
				//xmlを終了します。
				xml.WriteEndDocument();
			} finally {
				//ファイルをcloseする
				xml.Close();
			}
		}
		
		/**
		 * XMLから操作を行うコンストラクタです。
		 * 
		 * 渡された引数のディレクトリに対して、干渉を行います、
		 *
		 * @param	指定ディレクトリ
		 *
		 */
		public DeployDirectoryInformations(string directory) {
			fullpath = Path.Combine(directory,filename);
			try {
				//XmlDocumentを作成する
				XmlDocument myXmlDocument = new XmlDocument();
				// With a null resolver, Load does not fetch external DTDs or entities.
				myXmlDocument.XmlResolver = null;
				using(Stream fileReader = new FileStream(fullpath ,FileMode.Open ,FileAccess.Read))
				{
					//Xmlファイルを読み込む
					myXmlDocument.Load(fileReader);
					MagSiteManDataRoot = safeGetInnerText(myXmlDocument,"documentRoot");
					MagSiteDistHostURL = safeGetInnerText(myXmlDocument,"distributionHostURL");
					return;
				}

			}catch(FileNotFoundException ) {
				// Only a missing file is caught; a missing directory or malformed XML still throws
				// out of the constructor.
				MagSiteManDataRoot = null;
			}
		}

		/// <summary>
		/// This overload needs ASP.NET hosting, because it uses the web application's physical root
		/// as the directory.
		/// </summary>
		public DeployDirectoryInformations() : this(HttpRuntime.AppDomainAppPath) {
		}

	}
}
