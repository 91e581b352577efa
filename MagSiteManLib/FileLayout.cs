/*
 * Maps a deployment root onto a fixed tree of public, private, master and management folders, with
 * per-site and per-version folders beneath them. Every getter creates any folder it names that
 * does not yet exist, so calling a getter also prepares the disk. The one exception is
 * GetMasterDirectoryWithoutCreateDirectory, which still creates the master root but leaves the
 * version folder alone.
 */
using System.IO;

namespace MagSiteManLib
{
	/// <summary>
	/// FileLayout の概要の説明です。
	/// </summary>
	public class FileLayout
	{
		private const string masterImageRootDirectoryName = "master";
		private const string publicRootDirectoryName = "public";
		private const string privateRootDirectoryName = "private";
		private const string managementRootDirectoryName = "management";

		private static string forceToCreateDirectory(string deployRoot , string subDirectoryName)
		{
			string directoryPath;
			directoryPath = Path.Combine(deployRoot , subDirectoryName);

			// Directory.CreateDirectory also creates missing intermediate folders, so a two-level
			// name such as "site\main" is built in one call.
			if(Directory.Exists(directoryPath) == false)
				Directory.CreateDirectory(directoryPath);


			 return directoryPath;
		}


		public static string GetPublicRoot(string deployRoot)
		{
			return forceToCreateDirectory(deployRoot , FileLayout.publicRootDirectoryName);
		}

		public static string GetPrivateRoot(string deployRoot)
		{
			return forceToCreateDirectory(deployRoot , FileLayout.privateRootDirectoryName);
		}

		public static string GetMasterRoot(string deployRoot)
		{
			return forceToCreateDirectory(deployRoot , FileLayout.masterImageRootDirectoryName);
		}
		
		public static string GetManagementRoot(string deployRoot)
		{
			return forceToCreateDirectory(deployRoot , FileLayout.managementRootDirectoryName);
		}

		public static string GetPublicDirectory(string deployRoot , string siteID)
		{
			return forceToCreateDirectory(GetPublicRoot(deployRoot) , siteID);
		}

		public static string GetPublicDirectoryForMain(string deployRoot , string siteID)
		{
			// The backslash is a Windows separator written into the name, so the root "C:\d" with
			// site "magSite0001" gives "C:\d\public\magSite0001\main".
			return forceToCreateDirectory(GetPublicRoot(deployRoot) , siteID + @"\main");
		}

		public static string GetPublicDirectoryForExternal(string deployRoot , string siteID)
		{
			return forceToCreateDirectory(GetPublicRoot(deployRoot) , siteID + @"\ext");
		}

		public static string GetPrivateDirectory(string deployRoot , string siteID)
		{
			return forceToCreateDirectory(GetPrivateRoot(deployRoot) , siteID);
		}

		public static string GetMasterDirectory(string deployRoot , string version)
		{
			return forceToCreateDirectory(GetMasterRoot(deployRoot) , version);
		}

		public static string GetMasterDirectoryWithoutCreateDirectory(string deployRoot , string version)
		{
			// GetMasterRoot still creates the master folder; only the version folder itself is
			// left uncreated.
			return Path.Combine(GetMasterRoot(deployRoot) , version);
		}



	}
}
