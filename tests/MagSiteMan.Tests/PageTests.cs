/*
 * End-to-end tests of the web pages. Host copies the built pages and bin into a temporary app
 * folder, starts the server with start.sh and waits for the main page to answer. xUnit shares one
 * Host across PageTests, and ByName runs the tests in name order, so each Job works on the
 * settings, downloads, sites and metabase earlier Jobs left. Pages are driven by regex scraping:
 * Submit reposts a form, while Message and Options extract text for asserts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using MagSiteManLib;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace MagSiteMan.Tests
{
	/// <summary>
	/// Serves a copy of the built web application with start.sh, as the README starts it, and
	/// drives its pages as a browser does.
	/// </summary>
	public class Host : IDisposable
	{
		public const string BaseUrl = "http://127.0.0.1:8080/";
		public readonly string App = InTempFolder.NewFolder();
		public readonly string Data = InTempFolder.NewFolder();
		/// <summary>
		/// Redirects are not followed, so Job05 can inspect the 302 and its Location header.
		/// </summary>
		private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		private readonly Process server;

		public Host()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test output folder to the one holding the solution file. The
			// trailing slash is trimmed first because GetDirectoryName of a path ending in a slash
			// returns that same folder.
			while(!File.Exists(Path.Combine(root , "MagSiteMan.slnx")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			string src = Path.Combine(root , "MagSiteMan1");
			foreach(string page in Directory.GetFiles(src , "*.aspx"))
				File.Copy(page , Path.Combine(App , Path.GetFileName(page)));
			Util.RecursiveFileCopy(Path.Combine(src , "bin") , Path.Combine(App , "bin"));

			ProcessStartInfo start = new ProcessStartInfo("bash" , "\"" + Path.Combine(root , "start.sh") + "\" \"" + App + "\"");
			start.UseShellExecute = false;
			// The app writes MetaBase.xml and DirectoryInformations.xml into the App folder, where
			// Job02, Job06 and Job10 read them.
			start.EnvironmentVariables["IIS_METABASE"] = Path.Combine(App , "MetaBase.xml");
			server = Process.Start(start);
			// Polls up to 120 times, half a second apart, for about a minute. Connection errors
			// and non-success codes both throw and are retried. If the server never answers, the
			// loop simply ends and the first Job fails.
			for(int tries = 0 ; tries < 120 ; tries++) {
				try {
					client.GetAsync(BaseUrl + "MagSiteMan.aspx").Result.EnsureSuccessStatusCode();
					break;
				} catch(Exception) {
					Thread.Sleep(500);
				}
			}
		}

		public void Dispose()
		{
			Process.Start("kill" , server.Id.ToString()).WaitForExit();
			server.WaitForExit();
			Directory.Delete(App , true);
			Directory.Delete(Data , true);
		}

		public string Get(string page)
		{
			return client.GetStringAsync(BaseUrl + page).Result;
		}

		/// <summary>
		/// Posts the page's form back as a browser would: its hidden fields, text boxes and
		/// selected options, then the given name/value pairs (a button, checked boxes).
		/// </summary>
		public HttpResponseMessage Submit(string page , params string[] pairs)
		{
			// A fresh GET comes first, so the hidden fields posted back match the page as it is
			// now.
			string html = Get(page);
			Dictionary<string , string> form = new Dictionary<string , string>();
			// Only hidden and text inputs are collected. Checkboxes and buttons are left to the
			// caller, as a browser sends only checked boxes and the clicked button.
			foreach(Match input in Regex.Matches(html , "<input[^>]*type=\"(hidden|text)\"[^>]*>"))
				form[Attribute(input.Value , "name")] = Attribute(input.Value , "value");
			foreach(Match select in Regex.Matches(html , "<select[^>]*>.*?</select>" , RegexOptions.Singleline)) {
				// Only an option written exactly as selected="selected" directly after <option
				// counts. A select with none is omitted unless a pair supplies it.
				Match selected = Regex.Match(select.Value , "<option selected=\"selected\"[^>]*>");
				if(selected.Success)
					form[Attribute(select.Value , "name")] = Attribute(selected.Value , "value");
			}
			// Caller pairs come last, so they replace scraped values of the same name. An odd
			// count makes pairs[i + 1] run past the end.
			for(int i = 0 ; i < pairs.Length ; i += 2)
				form[pairs[i]] = pairs[i + 1];
			return client.PostAsync(BaseUrl + page , new FormUrlEncodedContent(form)).Result;
		}

		public string Post(string page , params string[] pairs)
		{
			HttpResponseMessage response = Submit(page , pairs);
			// Requiring 200 OK makes an error page or redirect fail the test; Job05 calls Submit
			// directly for its redirect.
			Assert.Equal(HttpStatusCode.OK , response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		private static string Attribute(string tag , string name)
		{
			// Needs a leading space and double quotes. A missing attribute gives an empty string,
			// so such a field is posted empty. Values are HTML-decoded as a browser would.
			Match value = Regex.Match(tag , " " + name + "=\"([^\"]*)\"");
			return value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : "";
		}

		public static string Message(string html)
		{
			// Takes the label text up to the first closing span; an empty or missing label yields
			// an empty string.
			return Regex.Match(html , "id=\"LabelMessages\"[^>]*>(.*?)</span>" , RegexOptions.Singleline).Groups[1].Value;
		}

		public static string[] Options(string html , string selectID)
		{
			// Returns option texts, not values: Job03 sees Version 1.01 while forms post 101. The
			// id must sit in the select's own tag.
			string select = Regex.Match(html , "<select[^>]*id=\"" + selectID + "\".*?</select>" , RegexOptions.Singleline).Value;
			return Regex.Matches(select , "<option[^>]*>([^<]*)</option>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
		}
	}

	/// <summary>
	/// Runs the page tests in the order of their names: each job goes on from the state the last left.
	/// </summary>
	public class ByName : ITestCaseOrderer
	{
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
		{
			// Job09 sorts before Job10 only because single-digit numbers are padded with a zero.
			return testCases.OrderBy(test => test.TestMethod.Method.Name);
		}
	}

	/// <summary>
	/// IClassFixture makes every Job share one Host, so one server runs for the whole class.
	/// </summary>
	[TestCaseOrderer("MagSiteMan.Tests.ByName" , "MagSiteMan.Tests")]
	public class PageTests : IClassFixture<Host>
	{
		private readonly Host host;

		public PageTests(Host host)
		{
			this.host = host;
		}

		private string path(params string[] parts)
		{
			return Path.Combine(new[] { host.Data }.Concat(parts).ToArray());
		}

		[Fact]
		public void Job01_FirstViewWarnsUntilTheSettingsAreMade()
		{
			string html = host.Get("MagSiteMan.aspx");
			Assert.Contains("設定が行われていません" , Host.Message(html));
			Assert.Contains("class=\"warn\"" , html);
			Assert.DoesNotContain("ButtonNewDir" , html);
		}

		[Fact]
		public void Job02_ChangeSettingsAfterTheConfirmBox()
		{
			// Reused twice: without CheckBoxChangeDirs the post is refused and no settings file is
			// written, while adding the checked box makes the same post succeed.
			string[] settings = { "TextBoxMagSiteRoot" , host.Data , "TextBoxDistURL" , Host.BaseUrl + "MagSiteDist/MagSiteDist.asmx" , "ButtonChangeDirs" , "設定を変更" };
			Assert.Contains("チェックが入っていない" , Host.Message(host.Post("MagSiteMan.aspx" , settings)));
			Assert.False(File.Exists(Path.Combine(host.App , "DirectoryInformations.xml")));

			Assert.Contains("設定しました" , Host.Message(host.Post("MagSiteMan.aspx" , settings.Concat(new[] { "CheckBoxChangeDirs" , "on" }).ToArray())));
			Assert.Contains(host.Data , File.ReadAllText(Path.Combine(host.App , "DirectoryInformations.xml")));

			string html = host.Get("MagSiteMan.aspx");
			Assert.Contains("value=\"" + host.Data + "\"" , html);
			Assert.Equal("" , Host.Message(html));
			// With settings made, the list shows the fresh metabase's only site, and the form
			// proposes magSite0001, the first free ID.
			Assert.Equal(new[] { "Default Web Site" } , Host.Options(html , "DropDownListWebSites"));
			Assert.Contains("value=\"magSite0001\"" , html);
		}

		[Fact]
		public void Job03_DownloadListsTheServersVersions()
		{
			Assert.Equal(new[] { "Version 1.01 【最新】" , "Version 1.00" } , Host.Options(host.Get("Download.aspx") , "ListBoxVersionList"));
		}

		[Fact]
		public void Job04_DownloadUnpacksTheMasterImage()
		{
			foreach(string version in new[] { "100" , "101" }) {
				Assert.Contains("展開が終了しました" , Host.Message(host.Post("Download.aspx" , "ListBoxVersionList" , version , "ButtonDownload" , "ダウンロード")));
				Assert.True(File.Exists(path("master" , version + ".zip")));
				Assert.True(File.Exists(path("master" , version , "default.htm")));
				Assert.Contains("<version>" + version + "</version>" , File.ReadAllText(path("master" , version , "version.xml")));
			}
			// A version already downloaded is not fetched again; the page reports that the zip
			// exists.
			string again = host.Post("Download.aspx" , "ListBoxVersionList" , "100" , "ButtonDownload" , "ダウンロード");
			Assert.Contains(".ZIPファイルが存在します" , Host.Message(again));
			Assert.Contains("Version 1.00 【ダウンロードと準備済み】" , Host.Options(host.Get("Download.aspx") , "ListBoxVersionList"));
			Assert.Contains("Version 1.01 【ダウンロード済み最新】" , Host.Options(host.Get("MagSiteMan.aspx") , "ListBoxVersionList"));
		}

		[Fact]
		public void Job05_ViewReadmeRedirectsToItsUrl()
		{
			// Submit rather than Post, because the answer is a 302 to the readme's URL.
			HttpResponseMessage response = host.Submit("Download.aspx" , "ListBoxVersionList" , "100" , "ButtonViewReadme" , "readmeを見る");
			Assert.Equal(HttpStatusCode.Found , response.StatusCode);
			Assert.Equal(Host.BaseUrl + "MagSiteDist/100.txt" , response.Headers.Location.ToString());
			Assert.Contains("Version 1.00" , host.Get("MagSiteDist/100.txt"));
		}

		[Fact]
		public void Job06_NewSiteInAVirtualDirectory()
		{
			// With an empty site list the new site gets magSite0001. Its page is copied from the
			// version 100 image, its master ID goes under private, and its alias goes into
			// MetaBase.xml.
			string html = host.Post("MagSiteMan.aspx" , "TextBoxNewDirMasterID" , "admin" , "TextBoxNewDirAlias" , "shop" , "DropDownListVersionListForNewDir" , "100" , "CheckBoxNewDir" , "on" , "ButtonNewDir" , "新規作成");
			Assert.Contains("新規作成を行いました" , Host.Message(html));
			Assert.Contains("Dir:  MagSiteVersion=100 ID=magSite0001 WebSite=1 Alias=shop" , Host.Options(html , "ListBoxList"));
			Assert.Contains("MagSite Version 1.00" , File.ReadAllText(path("public" , "magSite0001" , "main" , "default.htm")));
			Assert.Contains("admin" , File.ReadAllText(path("private" , "magSite0001" , "auth" , "master.xml")));
			Assert.Contains("name=\"shop\"" , File.ReadAllText(Path.Combine(host.App , "MetaBase.xml")));
		}

		[Fact]
		public void Job07_NewVirtualWebSite()
		{
			// The next ID is magSite0002, and with only site 1 in the metabase the new web site
			// gets number 2.
			string html = host.Post("MagSiteMan.aspx" , "TextBoxNewSiteMasterID" , "admin" , "TextBoxHostHeader" , "shop.example" , "TextBoxPortNumber" , "8081" , "DropDownListVersionListForNewSite" , "101" , "CheckBoxNewSite" , "on" , "ButtonNewSite" , "新規作成");
			Assert.Contains("仮想サイトの新規作成を行いました" , Host.Message(html));
			Assert.Contains("Site: MagSiteVersion=101 ID=magSite0002 HostHeader=shop.example PortNumber=8081 SiteNumber=2" , Host.Options(html , "ListBoxList"));
			Assert.Contains("MagSite1サイト[shop.example:8081]" , Host.Options(html , "DropDownListWebSites"));
			Assert.Contains("MagSite Version 1.01" , File.ReadAllText(path("public" , "magSite0002" , "main" , "default.htm")));
		}

		[Fact]
		public void Job08_UpgradeOneSite()
		{
			string html = host.Post("MagSiteMan.aspx" , "ListBoxVersionList" , "101" , "DropDownListVersionUpTarget" , "magSite0001" , "CheckBoxVersionUp" , "on" , "ButtonVersionUpOne" , "このサイトをバージョンアップ");
			Assert.Contains("バージョンアップが行われました" , Host.Message(html));
			Assert.Contains("Dir:  MagSiteVersion=101 ID=magSite0001 WebSite=1 Alias=shop" , Host.Options(html , "ListBoxList"));
			Assert.Contains("MagSite Version 1.01" , File.ReadAllText(path("public" , "magSite0001" , "main" , "default.htm")));
		}

		[Fact]
		public void Job09_UpgradeAllSites()
		{
			// Every site is set to the chosen version, here 100, although both were on 101. The
			// trailing space keeps the check from matching a longer version.
			string html = host.Post("MagSiteMan.aspx" , "ListBoxVersionList" , "100" , "CheckBoxVersionUpAll" , "on" , "ButtonVersionUpAll" , "全サイトをバージョンアップ");
			Assert.Contains("全サイトのバージョンアップが行われました" , Host.Message(html));
			Assert.All(Host.Options(html , "ListBoxList") , site => Assert.Contains("MagSiteVersion=100 " , site));
			foreach(string site in new[] { "magSite0001" , "magSite0002" })
				Assert.Contains("MagSite Version 1.00" , File.ReadAllText(path("public" , site , "main" , "default.htm")));
		}

		[Fact]
		public void Job10_RemoveASite()
		{
			foreach(string site in new[] { "magSite0001" , "magSite0002" })
				Assert.Contains("削除が完了しました" , Host.Message(host.Post("MagSiteMan.aspx" , "ListBoxList" , site , "CheckBoxConfirmToRemoveSite" , "on" , "ButtonRemoveSite" , "削除")));
			Assert.Empty(Host.Options(host.Get("MagSiteMan.aspx") , "ListBoxList"));
			string metaBase = File.ReadAllText(Path.Combine(host.App , "MetaBase.xml"));
			// Removal also deletes the alias node and site 2's node from the metabase.
			Assert.DoesNotContain("name=\"shop\"" , metaBase);
			Assert.DoesNotContain("name=\"2\"" , metaBase);
		}
	}
}
