using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.IO.Compression;
using MagSiteManLib;
using Xunit;

namespace MagSiteMan.Tests
{
	/// <summary>
	/// A fresh temporary folder for each test, removed afterwards.
	/// </summary>
	public abstract class InTempFolder : IDisposable
	{
		/// <summary>
		/// Base field initializers run before any derived constructor body, so IISTests can already
		/// use dir in its constructor.
		/// </summary>
		protected readonly string dir = NewFolder();

		public static string NewFolder()
		{
			// A GUID name makes it unlikely that two tests share a folder. FullName gives the
			// absolute path, which the page tests' Host also uses.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath() , Guid.NewGuid().ToString())).FullName;
		}

		public virtual void Dispose()
		{
			Directory.Delete(dir , true);
		}
	}

	public class SiteListTests : InTempFolder
	{
		[Fact]
		public void BothKindsAreSavedAndReadBackWithTheOldFileAsBak()
		{
			// Two saves in a row: the first writes only magSite0001, and the second rewrites the
			// list with both. The .bak must therefore hold the first file, as the checks below
			// expect.
			SiteList siteList = new SiteList(dir);
			siteList.AddVirtualDirectory("magSite0001" , "1" , "shop");
			siteList.Update();
			siteList.AddVirtualWebSite("magSite0002" , "shop.example" , "8081" , "2");
			siteList.Update();

			// A new instance reads the file from disk. Entries come back in the order added: the
			// directory entry first, then the site.
			ArrayList read = new SiteList(dir).GetList();
			Assert.Equal(2 , read.Count);
			SiteList.VirtualDirectoryInfo directory = (SiteList.VirtualDirectoryInfo)read[0];
			Assert.Equal(new[] { "magSite0001" , "1" , "shop" } , new[] { directory.SiteID , directory.TargetWebSite , directory.DirectoryAlias });
			SiteList.VirtualWebSiteInfo site = (SiteList.VirtualWebSiteInfo)read[1];
			Assert.Equal(new[] { "magSite0002" , "shop.example" , "8081" , "2" } , new[] { site.SiteID , site.HostHeader , site.PortNumber , site.SiteNumber });

			string bak = File.ReadAllText(Path.Combine(dir , "SiteList.bak"));
			Assert.Contains("magSite0001" , bak);
			Assert.DoesNotContain("magSite0002" , bak);

			// Another request reading the list at the same time does not keep it from being read.
			using(new FileStream(Path.Combine(dir , "SiteList.xml") , FileMode.Open , FileAccess.Read , FileShare.Read))
				Assert.Equal(2 , new SiteList(dir).GetList().Count);
		}

		[Fact]
		public void IDsIgnoreCaseNewIDsSkipUsedOnesAndDeleteRemovesOne()
		{
			SiteList siteList = new SiteList(dir);
			Assert.Empty(siteList.GetList());
			siteList.AddVirtualDirectory("magSite0001" , "1" , "shop");
			// The upper-case ID must still count as used.
			siteList.AddVirtualWebSite("MAGSITE0002" , "shop.example" , "8081" , "2");

			Assert.True(siteList.IsSiteID("MagSite0001"));
			Assert.False(siteList.IsSiteID("magSite0003"));
			// New IDs take the lowest free number. With 0001 and 0002 used, the next is 0003; once
			// 0001 is deleted, matched case-insensitively, it is handed out again.
			Assert.Equal("magSite0003" , siteList.GetNewSiteID());

			siteList.Delete("magsite0001");
			Assert.Single(siteList.GetList());
			Assert.Equal("magSite0001" , siteList.GetNewSiteID());
		}
	}

	public class DeployDirectoryInformationsTests : InTempFolder
	{
		[Fact]
		public void SettingsAreSavedAndReloadedAndMissingUntilThen()
		{
			// Nothing has been saved yet, so the object reports itself uninitialized and its
			// settings as null.
			DeployDirectoryInformations info = new DeployDirectoryInformations(dir);
			Assert.False(info.IsInitialized);
			Assert.Null(info.MagSiteManDataRoot);

			info.MagSiteManDataRoot = "/srv/magsite";
			info.MagSiteDistHostURL = "http://127.0.0.1:8080/MagSiteDist/MagSiteDist.asmx";
			info.Update();

			DeployDirectoryInformations read = new DeployDirectoryInformations(dir);
			Assert.True(read.IsInitialized);
			Assert.Equal("/srv/magsite" , read.MagSiteManDataRoot);
			Assert.Equal("http://127.0.0.1:8080/MagSiteDist/MagSiteDist.asmx" , read.MagSiteDistHostURL);

			// Another request reading the settings at the same time does not keep them from being read.
			using(new FileStream(Path.Combine(dir , "DirectoryInformations.xml") , FileMode.Open , FileAccess.Read , FileShare.Read))
				Assert.Equal("/srv/magsite" , new DeployDirectoryInformations(dir).MagSiteManDataRoot);
		}
	}

	public class UtilTests : InTempFolder
	{
		[Fact]
		public void IDsAndVersionNumbersTakeHalfWidthCharactersOnly()
		{
			// Only half-width ASCII letters and digits pass: the hyphen fails, as do full-width
			// letters and digits, and an empty string fails too.
			Assert.True(Util.IsValidID("magSite01"));
			Assert.False(Util.IsValidID(""));
			Assert.False(Util.IsValidID("mag-site"));
			Assert.False(Util.IsValidID("ｍａｇ"));

			Assert.True(Util.IsVersionNumber("101"));
			Assert.False(Util.IsVersionNumber(""));
			Assert.False(Util.IsVersionNumber("1a"));
			Assert.False(Util.IsVersionNumber("１０１"));
		}

		[Fact]
		public void CreateMasterImageUnpacksTheZipAndWritesVersionXml()
		{
			string image = Directory.CreateDirectory(Path.Combine(dir , "image" , "sub")).Parent.FullName;
			File.WriteAllText(Path.Combine(image , "sub" , "page.htm") , "page");
			string zip = Path.Combine(dir , "101.zip");
			ZipFile.CreateFromDirectory(image , zip);

			// The timestamp is written as year, month, day, hour, minute and second with no
			// separators, as the generatedDate check shows.
			Util.CreateMasterImage(dir , "101" , zip , new DateTime(2024 , 1 , 2 , 3 , 4 , 5));

			string master = Path.Combine(dir , "master" , "101");
			Assert.Equal("page" , File.ReadAllText(Path.Combine(master , "sub" , "page.htm")));
			string version = File.ReadAllText(Path.Combine(master , "version.xml"));
			Assert.Contains("<version>101</version>" , version);
			Assert.Contains("<generatedDate>20240102030405</generatedDate>" , version);
		}

		[Fact]
		public void RecursiveFileCopyCopiesANestedTreeAndOverwrites()
		{
			string source = Directory.CreateDirectory(Path.Combine(dir , "source" , "a" , "b")).Parent.Parent.FullName;
			File.WriteAllText(Path.Combine(source , "top.txt") , "new top");
			File.WriteAllText(Path.Combine(source , "a" , "b" , "deep.txt") , "deep");
			string target = Directory.CreateDirectory(Path.Combine(dir , "target")).FullName;
			// A same-named file already in the target shows that the copy overwrites it.
			File.WriteAllText(Path.Combine(target , "top.txt") , "old top");

			Util.RecursiveFileCopy(source , target);

			Assert.Equal("new top" , File.ReadAllText(Path.Combine(target , "top.txt")));
			Assert.Equal("deep" , File.ReadAllText(Path.Combine(target , "a" , "b" , "deep.txt")));
		}
	}

	public class IISTests : InTempFolder
	{
		public IISTests()
		{
			Environment.SetEnvironmentVariable("IIS_METABASE" , Path.Combine(dir , "MetaBase.xml"));
		}

		public override void Dispose()
		{
			// Cleared before the folder goes, so later tests fall back to the default metabase
			// location.
			Environment.SetEnvironmentVariable("IIS_METABASE" , null);
			base.Dispose();
		}

		[Fact]
		public void CreateDirRefusesAnAliasAlreadyUsedAndDeleteDirRemovesIt()
		{
			// A second CreateDir with the same alias returns false and leaves the first entry's
			// Path unchanged.
			Assert.True(IIS.CreateDir("localhost" , "1" , "shop" , "/data/main" , "/data/ext"));
			Assert.False(IIS.CreateDir("localhost" , "1" , "shop" , "/other/main" , "/other/ext"));
			using(DirectoryEntry shop = new DirectoryEntry("IIS://localhost/W3SVC/1/Root/shop"))
				Assert.Equal("/data/main" , shop.Properties["Path"].Value);

			Assert.True(IIS.DeleteDir("localhost" , "1" , "shop"));
			Assert.False(IIS.DeleteDir("localhost" , "1" , "shop"));
		}

		[Fact]
		public void CreateSiteTakesTheLowestFreeNumberFromTwoAndDeleteSiteRemovesIt()
		{
			// The fresh metabase has only site 1, so numbering starts at 2. After site 2 is
			// deleted, 2 is reused although 3 exists, so the lowest free number is chosen.
			Assert.Equal(2 , IIS.CreateSite("localhost" , "a.example" , 8081 , "/a/main" , "/a/ext"));
			Assert.Equal(3 , IIS.CreateSite("localhost" , "b.example" , 8082 , "/b/main" , "/b/ext"));
			Assert.True(IIS.DeleteSite("localhost" , "2"));
			Assert.False(IIS.DeleteSite("localhost" , "2"));
			Assert.Equal(2 , IIS.CreateSite("localhost" , "c.example" , 8083 , "/c/main" , "/c/ext"));
		}
	}
}
