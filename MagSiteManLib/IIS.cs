using System;
using System.DirectoryServices;
using System.IO;

namespace MagSiteManLib
{
	/// <summary>
	/// IIS の概要の説明です。
	/// </summary>
	public class IIS
	{
		private static bool isAppIsolatedIsBoolean(string serverName)
		{
			// Reads the schema entry for the AppIsolated property; its Syntax decides which
			// argument type AppCreate is given.
			using(DirectoryEntry newEntry = new DirectoryEntry("IIS://" + serverName + "/Schema/AppIsolated"))
			{	
				return (newEntry.Properties["Syntax"].Value.ToString().ToUpper() == "BOOLEAN");
			}
		}

		private static void invokeAppCreate(string serverName,DirectoryEntry entry)
		{
			if(isAppIsolatedIsBoolean(serverName)){
				// Passes false when the schema says the property is BOOLEAN, and the integer 1
				// otherwise.
				entry.Invoke("AppCreate",new object[] {false});
			}else{
				entry.Invoke("AppCreate",new object[] {1});
			}
		}

		private static void addSubDirectorySub(DirectoryEntry VDir,string vSubDirName , string subPhysicalPath)
		{
			// Children get read access only, with execute, write and script access all off.
			using(DirectoryEntry NewVDir = VDir.Children.Add(vSubDirName, "IIsWebVirtualDir")){
				NewVDir.Properties["AccessRead"][0] = true;
				NewVDir.Properties["AccessExecute"][0] = false;
				NewVDir.Properties["AccessWrite"][0] = false;
				NewVDir.Properties["AccessScript"][0] = false;
				NewVDir.Properties["Path"][0] = subPhysicalPath;
				NewVDir.CommitChanges();
			}
		}
		/// <summary>
		/// The child aliases and folder names are fixed, so subPhysicalPath must contain resize,
		/// attach and text subfolders.
		/// </summary>
		private static void addSubDirectorySub(DirectoryEntry VDir,string subPhysicalPath)
		{
			addSubDirectorySub(VDir , "resize" , Path.Combine(subPhysicalPath , "resize"));
			addSubDirectorySub(VDir , "attach" , Path.Combine(subPhysicalPath , "attach"));
			addSubDirectorySub(VDir , "text" , Path.Combine(subPhysicalPath , "text"));
		}



		/**
		 * @param	vDirName は アウタリズムではなく、ディレクトリの名前を指定すること。
		 * @param	physicalPath は、物理パスで指定する必要があることに注意せよ。
		 *
		 * @retval false は、指定された仮想ディレクトリが、すでに作成されているケース。
		 *
		 */
		public static bool CreateDir(string serverName , string webSiteNumber , string vDirName , string physicalPath , string subPhysicalPath)
		{
			using(DirectoryEntry rootEntry = new DirectoryEntry("IIS://" + serverName + "/W3SVC/" + webSiteNumber + "/Root")){
			
				//仮想ディレクトリ一覧を列挙する。
				foreach (DirectoryEntry VDirNode in rootEntry.Children) {
					// The name comparison is case-sensitive, and a match returns false before
					// anything is changed.
					if(VDirNode.Name == vDirName) {
						return false;
					}
				}
				
				using(DirectoryEntry NewVDir = rootEntry.Children.Add(vDirName, "IIsWebVirtualDir")) {
					
					NewVDir.Properties["AccessRead"][0] = true;
					NewVDir.Properties["AccessExecute"][0] = true;
					NewVDir.Properties["AccessWrite"][0] = false;
					NewVDir.Properties["AccessScript"][0] = true;
					NewVDir.Properties["EnableDefaultDoc"][0] = true;
					NewVDir.Properties["Path"][0] = physicalPath;
					// The entry has to be committed and exist in the metabase before AppCreate can
					// be invoked on it.
					NewVDir.CommitChanges();
					
					invokeAppCreate(serverName , NewVDir);
					// This overwrites whatever isolation value AppCreate stored, so it needs a
					// second commit.
					NewVDir.Properties["AppIsolated"][0] = 2;
					NewVDir.CommitChanges();
			
					addSubDirectorySub(NewVDir , subPhysicalPath);

				}
			}

			return true;
		}


		/**
		 * 仮想サーバを追加するメソッドです。
		 * 
		 * 追加を行い、addされたサーバのサーバ番号を返却する。
		 */
		public static int CreateSite(string serverName , string hostHeader , ushort portNumber , string physicalPath , string subPhysicalPath)
		{
			int siteIndex;
			using(DirectoryEntry serverEntry = new DirectoryEntry("IIS://" + serverName + "/W3SVC")) {
				// Finds the lowest free site number from 2 upward by re-scanning all children for
				// each candidate; with sites 1, 2, 3 and 5 present it picks 4.
				for(siteIndex = 2; ; siteIndex++){
					bool isExistServerIndex = false;
					foreach (DirectoryEntry siteNode in serverEntry.Children) {
						if(siteNode.Name == siteIndex.ToString()) {
							isExistServerIndex = true;
							break;
						}
					}
					
					if(isExistServerIndex == false)
						break;
				}
				
				using(DirectoryEntry siteEntry = serverEntry.Children.Add(siteIndex.ToString(), "IIsWebServer")){
					siteEntry.Properties["ServerComment"][0] = "MagSite1サイト[" + hostHeader + ":" + portNumber + "]";
					// The binding uses the IIS form IP:port:host with an empty IP part, so the
					// port 80 and host "a.example" give ":80:a.example".
					siteEntry.Properties["ServerBindings"].Add(":" + portNumber + ":" + hostHeader);
					siteEntry.CommitChanges();
					
					// A site's root virtual directory must be named ROOT for IIS to serve it.
					using(DirectoryEntry rootEntry = siteEntry.Children.Add("ROOT", "IIsWebVirtualDir")) {
						rootEntry.Properties["AccessRead"][0] = true;
						rootEntry.Properties["AccessExecute"][0] = true;
						rootEntry.Properties["AccessWrite"][0] = false;
						rootEntry.Properties["AccessScript"][0] = true;
						rootEntry.Properties["EnableDefaultDoc"][0] = true;
						rootEntry.Properties["Path"][0] = physicalPath;
						rootEntry.CommitChanges();
						
					
						invokeAppCreate(serverName , rootEntry);
						rootEntry.Properties["AppIsolated"][0] = 2;
						rootEntry.CommitChanges();

						addSubDirectorySub(rootEntry , subPhysicalPath);

					}
					
				}
			}


			return siteIndex;

		}
		
		
		public static bool DeleteDir(string serverName , string webSiteNumber , string vDirName)
		{
			using(DirectoryEntry rootEntry = new DirectoryEntry("IIS://" + serverName + "/W3SVC/" + webSiteNumber + "/Root")){
				foreach (DirectoryEntry VDirNode in rootEntry.Children) {
					if(VDirNode.Name == vDirName) {
						// Deletion is invoked on the parent and passes the child's class name and
						// its own name.
						rootEntry.Invoke("Delete" , new object[] {"IIsWebVirtualDir",vDirName});
						return true;
					}
				}
			}
			return false;
		}

		/**
		 * 仮想サーバを削除するメソッドです。
		 * 
		 * @return	引数とした渡したサーバ番号のサイトが存在し、削除した場合は、true を返却する。
		 *			存在しない場合は、 false を返却する。
		 */
		public static bool DeleteSite(string serverName , string webSiteNumber)
		{
			using(DirectoryEntry serverEntry = new DirectoryEntry("IIS://" + serverName + "/W3SVC")) {
				foreach (DirectoryEntry siteNode in serverEntry.Children) {
					if(siteNode.Name == webSiteNumber) {
						// As in DeleteDir, the parent removes the child, here the IIsWebServer
						// numbered webSiteNumber.
						serverEntry.Invoke("Delete" , new object[] {"IIsWebServer" , webSiteNumber});
						return true;
					}
				}
			}
			return false;
		}
	}
}
