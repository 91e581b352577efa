/*
 * Collects helpers for the management pages. They write marker files to test whether a folder is
 * writable, and turn text into HTML paragraphs for Label controls. They also unpack a master image
 * zip into its version folder and write a version.xml beside it. The rest check version numbers
 * and IDs character by character and copy a folder tree recursively.
 */
using System.IO;
using System.Xml;
using System;
using System.DirectoryServices;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using AZipWrapper;
using SimpleCharTestLib;


namespace MagSiteManLib
{
	public delegate void GetDeployDirectory(string fullpath);

	/**
	 * Util の概要の説明です。
	 */
	public class Util
	{
		/**
		 * 指定したファイル名で、指定したディレクトリ内に
		 * ダミーのファイルを作成する。
		 *
		 * そのファイルに対しては、ガベンジコレクションの対象とせず、
		 * 一時ファイルとして使えるものとする。
		 */
		public static void WriteDummyFile(string filename)
		{
			using(StreamWriter stream = new StreamWriter(filename)){
				stream.WriteLine("これは書き込み権限チェックのために書き込まれたファイルです。");
				stream.WriteLine("削除しても問題ありませんが、権限の確認が実行されると再作成されます。");
			}	
		}

		public static void WriteDummyDirectoryAndFile(string directory)
		{
			// The test folder is deleted recursively and recreated on each call, so nothing from
			// an earlier check remains.
			string dummyDirectory = Path.Combine(directory , "writetest.dir");
			string dummyFileName = Path.Combine(dummyDirectory , "writetest.txt");
			if(Directory.Exists(dummyDirectory))
				Directory.Delete(dummyDirectory,true);
			Directory.CreateDirectory(dummyDirectory);
			WriteDummyFile(dummyFileName);
		}



		/**
		 * 文字列を、段落情報を表すタグにラップして返却する処理です。
		 */
		public static string BuildParaString(string message)
		{
			StringBuilder sb = new StringBuilder();
			StringReader sr = new StringReader(message);
			
			// Each line is HTML-encoded and wrapped in its own paragraph, so "a<b\nc" becomes
			// "<p>a&lt;b</p>\r\n<p>c</p>\r\n" and an empty message gives an empty string.
			while(true) {
				string line = sr.ReadLine();
				if(line == null)
					break;
				sb.Append("<p>");
				sb.Append(HttpUtility.HtmlEncode(line));
				sb.Append("</p>");
				sb.Append("\r\n");
			}

			return sb.ToString();
		}
		public static void SetWarnMessage(Label label , string message)
		{
			label.Text = BuildParaString(message);
			// The CSS class "warn" or "normal" is what separates the two message styles.
			label.CssClass = "warn";
		}

		public static void SetNormalMessage(Label label , string message)
		{
			label.Text = BuildParaString(message);
			label.CssClass = "normal";
		}







		public static void CreateMasterImage(string deployDirectory , string version , string zipFileName , DateTime generatedDate)
		{
			string targetDirectory = FileLayout.GetMasterDirectory(deployDirectory , version);
			Directory.CreateDirectory(targetDirectory);

			// The zip is unpacked into the version folder under the master root.
			ZipWrapper.UnzipDirectory(targetDirectory , zipFileName);

			string versionFile = Path.Combine(targetDirectory , "version.xml");
			XmlTextWriter xml = new XmlTextWriter(versionFile , Encoding.UTF8);
			try {
				//xmlを開始します。
				xml.WriteStartDocument();
				
				//要素を開始します。
				xml.WriteStartElement("versionInfo", @"http://www.magsiteman.example/xmlns/MagSiteMan/version");
				
				xml.WriteElementString("version" , @"http://www.magsiteman.example/xmlns/MagSiteMan/version" , version);
				// The date is stored as 14 digits, year first, for example 20240131235959 for
				// 2024-01-31 23:59:59.
				xml.WriteElementString("generatedDate" , @"http://www.magsiteman.example/xmlns/MagSiteMan/version" , generatedDate.ToString("yyyyMMddHHmmss"));
				
				//要素を終了します。
				xml.WriteEndElement();
				//xmlを終了します。
				xml.WriteEndDocument();
			} finally {
				//ファイルをcloseする
				xml.Close();
			}
		}

		public static bool IsVersionNumber(string name)
		{
			// An empty name is rejected; otherwise every character must pass the digit test.
			if(name.Length == 0)
				return false;
			foreach(char c in name) {
				if(!SimpleCharTest.IsDigit(c)) {
					return false;
				}
			}
			return true;
		}

		public static string BuildReadableVersionString(string version)
		{
			// The first character becomes the major part and the rest follows the dot, so "101"
			// becomes "Version 1.01"; an empty string makes Substring throw.
			return "Version " + version.Substring(0,1) + "." + version.Substring(1);
		}

		public static bool IsValidID(string id)
		{
			// An empty ID is rejected; otherwise every character must be a letter or a digit.
			if(id == "")
				return false;
			foreach(char c in id) {
				if(!SimpleCharTest.IsAlphaOrDigit(c)){
					return false;
				}
			}
			return true;
		}

		/**
		 * 指定したディレクトリを、指定したディレクトリにコピーする。
		 *
		 * それぞれのパラメータにディレクトリを追加した形で書き終えた。
		 */
		public static void RecursiveFileCopy(string srcDirectory , string dstDirectory){
			//出力先のディレクトリを実在させておく。
			if(!Directory.Exists(dstDirectory))
				Directory.CreateDirectory(dstDirectory);

			//自分直下のファイルをコピーする。
			string[] srcFiles=Directory.GetFiles(srcDirectory);
			foreach(string srcFilename in srcFiles) {
				// Existing files of the same name in the destination are overwritten.
				File.Copy(srcFilename ,  Path.Combine(dstDirectory , Path.GetFileName(srcFilename)) , true);
			}
			
			//自分直下にあるディレクトリ分、メソッドを再
			{
				string[] srcSubDirs=Directory.GetDirectories(srcDirectory);
				foreach(string srcSubDirName in srcSubDirs) {
					// Each subfolder is copied into a destination folder with the same name, which
					// the recursive call creates if needed.
					RecursiveFileCopy(srcSubDirName , Path.Combine(dstDirectory , Path.GetFileName(srcSubDirName)));
				}
			}
		}


	}
}
