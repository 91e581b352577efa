/*
 * Serves an IIS admin page that provisions, lists, upgrades and removes hosted sites, each one
 * stored under a configured data root and registered either as a virtual directory in an existing
 * IIS web site or as a new IIS web site. Page_Load fills the lists only on the first request. Each
 * button handler then checks its inputs and its confirmation checkbox in a fixed order, returning
 * with a warning at the first failure. After a change, the handler persists it, clears every
 * confirmation checkbox and rebuilds the affected lists. Page_PreRender runs after the handlers
 * and hides the main settings panel until the data root and distribution URL have been configured.
 */
namespace MagSiteMan1 {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Xml;
	using System.DirectoryServices;
	using MagSiteManLib;

	public class MagSiteMan : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Button ButtonDetailInfo;
		protected System.Web.UI.WebControls.CheckBox CheckBoxConfirmToRemoveSite;
		protected System.Web.UI.WebControls.Button ButtonRemoveSite;
		protected System.Web.UI.WebControls.CheckBox CheckBoxChangeDirs;

		/// <summary>
		/// Item values are site IDs; ButtonRemoveSite_Click looks the selected value up again in
		/// SiteList instead of trusting the display text.
		/// </summary>
		protected System.Web.UI.WebControls.ListBox ListBoxList;
		protected System.Web.UI.WebControls.TextBox TextBoxNewDirMasterID;
		protected System.Web.UI.WebControls.TextBox TextBoxNewDirAlias;
		protected System.Web.UI.WebControls.CheckBox CheckBoxNewDir;
		protected System.Web.UI.WebControls.Button ButtonNewDir;
		protected System.Web.UI.WebControls.TextBox TextBoxNewSiteMasterID;
		protected System.Web.UI.WebControls.TextBox TextBoxHostHeader;
		protected System.Web.UI.WebControls.TextBox TextBoxPortNumber;
		protected System.Web.UI.WebControls.CheckBox CheckBoxNewSite;
		protected System.Web.UI.WebControls.Button ButtonNewSite;

		protected System.Web.UI.WebControls.Label LabelMyName;
		protected System.Web.UI.WebControls.Label LabelMessages;
		protected System.Web.UI.WebControls.Panel PanelMainSettings;

		protected System.Web.UI.WebControls.TextBox TextBoxMagSiteRoot;
		protected System.Web.UI.WebControls.TextBox TextBoxDistURL;
		/// <summary>
		/// Item values are the raw version directory names under the master root, and the display
		/// text is the readable form; newest first after createVersionList.
		/// </summary>
		protected System.Web.UI.WebControls.ListBox ListBoxVersionList;
		/// <summary>
		/// Item values are IIS site names from the metabase, passed to IIS.CreateDir and stored as
		/// the target web site of a new virtual directory.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList DropDownListWebSites;
		protected System.Web.UI.WebControls.DropDownList DropDownListVersionListForNewDir;
		protected System.Web.UI.WebControls.DropDownList DropDownListVersionListForNewSite;
		protected System.Web.UI.WebControls.TextBox TextBoxMagSiteIDForNewDir;
		protected System.Web.UI.WebControls.TextBox TextBoxMagSiteIDForNewSite;
		protected System.Web.UI.WebControls.DropDownList DropDownListVersionUpTarget;
		protected System.Web.UI.WebControls.Button ButtonVersionUpAll;
		protected System.Web.UI.WebControls.Button ButtonVersionUpOne;
		protected System.Web.UI.WebControls.CheckBox CheckBoxVersionUp;
		protected System.Web.UI.WebControls.CheckBox CheckBoxVersionUpAll;
		protected System.Web.UI.WebControls.Button ButtonChangeDirs;

		private void setWarnMessage (string message) {
			Util.SetWarnMessage(LabelMessages, message);
		}

		/// <summary>
		/// Builds a multi-line warning for a failed write probe: the probed path, the caller's
		/// extra text (which should end in a line break, since it is joined directly to the next
		/// sentence) and the full exception text.
		/// </summary>
		private void setWarnMessageForTesting (string message, string path, System.Exception e) {
			setWarnMessage("ディレクトリ" + path + "の書き込みテストに失敗しました。" + "\r\n" + "書き込み権限を確認できないため、設定ファイルを保存できません。" + "\r\n" + "指定ディレクトリは、各種ファイルを保存するディレクトリとして設定されませんでした。" + "\r\n" + message + "このディレクトリに、アクセスに使用しているアカウントから読み書き等が可能な権限が与えられているか確認して下さい。" + "\r\n\r\n" + "例外情報:" + "\r\n" + e.ToString());
		}

		private void setNormalMessage (string message) {
			Util.SetNormalMessage(LabelMessages, message);
		}

		/// <summary>
		/// Reads the site's version from version.xml in its public main directory, using the first
		/// "version" element in the given namespace. A missing file, malformed XML or a missing
		/// element all raise an exception; the exception is swallowed and "???" is returned
		/// instead. An empty XmlNodeList yields null for [0], so the InnerText access throws and
		/// takes the same path.
		/// </summary>
		private string queryMagSiteVersion (MagSiteManLib.DeployDirectoryInformations dirInfo, string siteID) {
			try {
				string dir = MagSiteManLib.FileLayout.GetPublicDirectoryForMain(dirInfo.MagSiteManDataRoot, siteID);
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.Load(Path.Combine(dir, "version.xml"));
				return xmldoc.GetElementsByTagName("version", "http://www.magsiteman.example/xmlns/MagSiteMan/version")[0].InnerText;
			} catch (System.Exception) {
			}
			return "???";
		}

		/// <summary>
		/// Walks the whole control tree depth-first and unticks every control whose ID starts with
		/// "CheckBox", so each confirmation must be given again for the next action. The cast
		/// assumes that prefix is only used on CheckBox controls; any other control type with such
		/// an ID would throw InvalidCastException.
		/// </summary>
		private void clearChecks (ControlCollection collection) {
			foreach (System.Web.UI.Control control in collection) {
				if (control.ID != null && control.ID.StartsWith("CheckBox")) {
					CheckBox checkBox = (CheckBox) control;
					checkBox.Checked = false;
				}
				clearChecks(control.Controls);
			}
		}

		private void createVersionList () {
			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			// With no data root configured there is no master directory to scan, so the lists are
			// left untouched.
			if (dirInfo.MagSiteManDataRoot == null) {
				return;
			}
			ListBoxVersionList.Items.Clear();
			DropDownListVersionListForNewDir.Items.Clear();
			DropDownListVersionListForNewSite.Items.Clear();
			string[] dirs = Directory.GetDirectories(FileLayout.GetMasterRoot(dirInfo.MagSiteManDataRoot));
			ArrayList versionArray = new ArrayList();
			foreach (string oneDir in dirs) {
				string name = Path.GetFileName(oneDir);
				// Only subdirectories whose names pass Util.IsVersionNumber count as versions;
				// other folders under the master root are ignored.
				if (Util.IsVersionNumber(name)) {
					versionArray.Add(name);
				}
			}
			// ArrayList.Sort compares the names as strings, so "latest" means the last name in
			// string order, not necessarily the highest number.
			versionArray.Sort();
			foreach (string version in versionArray) {
				string oneString = Util.BuildReadableVersionString(version);
				// Each version is inserted at index 0, which reverses the sorted order: for sorted
				// [v1, v2, v3] the lists end up v3, v2, v1. Only v3, the last sorted name, gets
				// the downloaded-latest tag. Index 0 is therefore the newest version, which the
				// new-site handlers rely on when they reset the selection.
				if (version == (string) versionArray[versionArray.Count - 1]) {
					oneString = oneString + " 【ダウンロード済み最新】";
				}
				ListBoxVersionList.Items.Insert(0, new ListItem(oneString, version));
				DropDownListVersionListForNewDir.Items.Insert(0, new ListItem(oneString, version));
				DropDownListVersionListForNewSite.Items.Insert(0, new ListItem(oneString, version));
			}
		}

		private void createWebSiteList() {
			// Queries the local IIS metabase through ADSI and keeps only children whose schema
			// class is IIsWebServer, which skips other W3SVC children such as filters and the info
			// node. The display text is the ServerComment and the value is the site's metabase
			// name. Each child entry is disposed through its own using block.
			using (DirectoryEntry entry = new DirectoryEntry("IIS://localhost/W3SVC")) {
				DropDownListWebSites.Items.Clear();

				foreach (DirectoryEntry site in entry.Children) {
					using (site) {
						if (site.SchemaClassName == "IIsWebServer") {
							//Populate the dropdown list with an Item containing the ServerComment
							//property and a Value containing the Name property 
							string serverComment = site.Properties["ServerComment"][0].ToString();
							DropDownListWebSites.Items.Add(new ListItem(serverComment, site.Name));
						}
					}
				}
			}
		}

		/// <summary>
		/// Proposes one fresh site ID from SiteList and puts it in both create forms, so the two
		/// forms start with the same suggestion.
		/// </summary>
		private void reloadNewID (SiteList siteList) {
			TextBoxMagSiteIDForNewDir.Text = siteList.GetNewSiteID();
			TextBoxMagSiteIDForNewSite.Text = TextBoxMagSiteIDForNewDir.Text;
		}

		/// <summary>
		/// Rebuilds the site list box and the version-up target dropdown from SiteList. For each
		/// site, queryMagSiteVersion reads that site's version.xml from disk. Any entry that is not
		/// a VirtualDirectoryInfo is treated as a VirtualWebSiteInfo.
		/// </summary>
		private void reloadSiteList (DeployDirectoryInformations dirInfo, SiteList siteList) {
			ListBoxList.Items.Clear();
			DropDownListVersionUpTarget.Items.Clear();
			foreach (SiteList.VirtualInfo info in siteList.GetList()) {
				string text;
				if (info is SiteList.VirtualDirectoryInfo) {
					text = String.Format("Dir:  MagSiteVersion={0} ID={1} WebSite={2} Alias={3}", queryMagSiteVersion(dirInfo, info.SiteID), info.SiteID, ((SiteList.VirtualDirectoryInfo) info).TargetWebSite, ((SiteList.VirtualDirectoryInfo) info).DirectoryAlias);
				} else {
					text = String.Format("Site: MagSiteVersion={0} ID={1} HostHeader={2} PortNumber={3} SiteNumber={4}", queryMagSiteVersion(dirInfo, info.SiteID), info.SiteID, ((SiteList.VirtualWebSiteInfo) info).HostHeader, ((SiteList.VirtualWebSiteInfo) info).PortNumber, ((SiteList.VirtualWebSiteInfo) info).SiteNumber);
				}
				ListItem item = new ListItem(text, info.SiteID);
				ListBoxList.Items.Add(item);
				DropDownListVersionUpTarget.Items.Add(item);
			}
		}

		private void Page_Load(object sender, System.EventArgs e) {

			SiteList siteList = new SiteList();
			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();

			// Lists and text boxes are filled only on the first request; post-backs keep their
			// contents through view state, and handlers rebuild them explicitly after a change.
			if (!IsPostBack) {
				LabelMyName.Text = MagSiteManLib.Version.FullName;
				// Falls back to a suggested root path when none is stored. Only the text box shows
				// this value; nothing is saved until ButtonChangeDirs_Click succeeds.
				TextBoxMagSiteRoot.Text = dirInfo.MagSiteManDataRoot != null ? dirInfo.MagSiteManDataRoot : @"c:\MagSiteRoot";
				TextBoxDistURL.Text = dirInfo.MagSiteDistHostURL != null ? dirInfo.MagSiteDistHostURL : "";

				if (!dirInfo.IsInitialized) {
					setWarnMessage(@"各種ファイルを保存するディレクトリ、または使用するMagSiteDistサーバのURLの設定が行われていません。これらを設定しない限り、その他の全て操作を行うことはできません。");
				}

				createVersionList();
				createWebSiteList();
				reloadNewID(siteList);
				reloadSiteList(dirInfo, siteList);
			}

		}

		/// <summary>
		/// Checks the confirmation box, the two non-empty inputs and that the directory exists, in
		/// that order. It then probes that both the chosen data root and the application directory
		/// can be written. Only when both probes succeed does it store the settings through
		/// DeployDirectoryInformations.Update.
		/// </summary>
		private void ButtonChangeDirs_Click(object sender, System.EventArgs e) {
			if (!CheckBoxChangeDirs.Checked) {
				setWarnMessage(@"「本当に設定を変更する場合にチェック」のチェックボックスにチェックが入っていないため、変更は行われませんでした。");
				return;
			}
			if (TextBoxMagSiteRoot.Text.Trim().Length == 0) {
				setWarnMessage(@"各種ファイルを保存するディレクトリが指定されていないため、変更は行われませんでした。");
				return;
			}
			if (TextBoxDistURL.Text.Trim().Length == 0) {
				setWarnMessage(@"使用するMagSiteDistサーバのURLが指定されていないため、変更は行われませんでした。");
				return;
			}
			if (!Directory.Exists(TextBoxMagSiteRoot.Text)) {
				setWarnMessage("ディレクトリ、" + TextBoxMagSiteRoot.Text + @"は見つかりません。変更は行われませんでした。");
				return;
			}

			try {
				MagSiteManLib.Util.WriteDummyDirectoryAndFile(TextBoxMagSiteRoot.Text);
			} catch (System.Exception exception) {
				setWarnMessageForTesting("正しいディレクトリを指定しているか確認して下さい。" + "\r\n", TextBoxMagSiteRoot.Text, exception);
				return;
			}

			// The second probe writes a file in the application's own directory. Its warning says
			// the settings file cannot be saved, so a failure here stops before Update.
			string tempFile = Path.Combine(HttpRuntime.AppDomainAppPath, @"writetest.txt");
			try {
				MagSiteManLib.Util.WriteDummyFile(tempFile);
			} catch (System.Exception exception) {
				setWarnMessageForTesting(@"", HttpRuntime.AppDomainAppPath, exception);
				return;
			} finally {
				try {
					File.Delete(tempFile);
				} catch (System.Exception) {
				}
			}

			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			dirInfo.MagSiteManDataRoot = TextBoxMagSiteRoot.Text;
			dirInfo.MagSiteDistHostURL = TextBoxDistURL.Text;
			dirInfo.Update();
			// The lists are not rebuilt here; they keep their view-state contents until a later
			// first-time load or another handler refreshes them.
			clearChecks(Controls);

			setNormalMessage("ディレクトリおよびURL情報を設定しました。");
		}

		/// <summary>
		/// Page_PreRender runs after the click handlers and reads the settings again through a new
		/// DeployDirectoryInformations. Saving the directories therefore controls whether the main
		/// panel is shown in this same response.
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e) {
			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			PanelMainSettings.Visible = dirInfo.IsInitialized;
		}


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches the button, Load and PreRender handlers before base.OnInit
		/// runs, so they are in place for the rest of the page lifecycle.
		/// </summary>
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。このメソッドの内容を
		///		コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {  
			this.ButtonRemoveSite.Click += new System.EventHandler(this.ButtonRemoveSite_Click);
			this.ButtonNewDir.Click += new System.EventHandler(this.ButtonNewDir_Click);
			this.ButtonNewSite.Click += new System.EventHandler(this.ButtonNewSite_Click);
			this.ButtonVersionUpOne.Click += new System.EventHandler(this.ButtonVersionUpOne_Click);
			this.ButtonVersionUpAll.Click += new System.EventHandler(this.ButtonVersionUpAll_Click);
			this.ButtonChangeDirs.Click += new System.EventHandler(this.ButtonChangeDirs_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
	
		}
		#endregion

		/// <summary>
		/// Lays out the files shared by both kinds of new site. It copies the chosen version's
		/// master tree into the main public path and makes sure the external path exists. It then
		/// writes auth\master.xml, holding the master ID, in the site's private directory. Finally
		/// it writes customize.xml in the public directory, pointing at the private data directory
		/// and the external document root.
		/// </summary>
		private void newCommon (DeployDirectoryInformations dirInfo, string physicalPathForMain, string physicalPathForExt, string newMagSiteID, string versionNumber, string masterID) {
			string sourceMain = FileLayout.GetMasterDirectoryWithoutCreateDirectory(dirInfo.MagSiteManDataRoot, versionNumber);
			Util.RecursiveFileCopy(sourceMain, physicalPathForMain);
			if (!Directory.Exists(physicalPathForExt)) {
				Directory.CreateDirectory(physicalPathForExt);
			}
			string masterFile = Path.Combine(FileLayout.GetPrivateDirectory(dirInfo.MagSiteManDataRoot, newMagSiteID), @"auth\master.xml");
			// The private auth directory may not exist yet for a new ID, so it is created before
			// the writer opens the file.
			Directory.CreateDirectory(Path.GetDirectoryName(masterFile));
			XmlTextWriter masterWriter = new XmlTextWriter(masterFile, System.Text.Encoding.UTF8);
			try {
				masterWriter.WriteStartDocument();
				masterWriter.WriteStartElement("authInfo", "http://www.sellavio.co.jp/ns/magsite1/auth");
				masterWriter.WriteElementString("id", "http://www.sellavio.co.jp/ns/magsite1/auth", masterID);
			} finally {
				masterWriter.Close();
			}

			// create customize.xml
			string customizeFile = Path.Combine(FileLayout.GetPublicDirectory(dirInfo.MagSiteManDataRoot, newMagSiteID), @"customize.xml");
			XmlTextWriter customizeWriter = new XmlTextWriter(customizeFile, System.Text.Encoding.UTF8);
			try {
				customizeWriter.WriteStartDocument();
				customizeWriter.WriteStartElement("settings", "http://www.sellavio.co.jp/ns/magsite1/customize");
				customizeWriter.WriteElementString("dataDirectory", "http://www.sellavio.co.jp/ns/magsite1/customize", FileLayout.GetPrivateDirectory(dirInfo.MagSiteManDataRoot, newMagSiteID));
				customizeWriter.WriteElementString("externalDocumentRootDirectory", "http://www.sellavio.co.jp/ns/magsite1/customize", physicalPathForExt);
			} finally {
				customizeWriter.Close();
			}
		}

		/// <summary>
		/// Checks run in order: ID present, ID valid, ID unused, master ID present, alias present,
		/// version chosen, confirmation ticked. Nothing is changed on disk or in IIS until all of
		/// them pass.
		/// </summary>
		private void ButtonNewDir_Click (object sender, System.EventArgs e) {

			if (TextBoxMagSiteIDForNewDir.Text.Trim().Length == 0) {
				setWarnMessage("管理IDが入力されていません。新規作成は行われませんでした。");
				return;
			}

			// The ID is trimmed before validation, so surrounding spaces typed by the user are
			// neither rejected nor stored.
			string newMagSiteID = TextBoxMagSiteIDForNewDir.Text.Trim();
			if (!Util.IsValidID(newMagSiteID)) {
				setWarnMessage(TextBoxMagSiteIDForNewDir.Text + "は、管理IDとして不適当です。1文字以上の半角英数字のみで記述してください。新規作成は行われませんでした。");
				return;
			}

			SiteList siteList = new SiteList();
			if (siteList.IsSiteID(newMagSiteID)) {
				setWarnMessage("管理ID: " + newMagSiteID + "は、既に使用されています。別のIDを指定してください。なお、アルファベット大文字小文字は区別されません。新規作成は行われませんでした。");
				return;
			}

			if (TextBoxNewDirMasterID.Text.Trim().Length == 0) {
				setWarnMessage("マスター認証IDが入力されていません。新規作成は行われませんでした。");
				return;
			}

			if (TextBoxNewDirAlias.Text.Trim().Length == 0) {
				setWarnMessage("仮想ディレクトリのalias名が入力されていません。新規作成は行われませんでした。");
				return;
			}

			if (DropDownListVersionListForNewDir.SelectedItem == null) {
				setWarnMessage("MagSiteバージョンが指定されていません。新規作成は行われませんでした。");
				return;
			}

			if (!CheckBoxNewDir.Checked) {
				setWarnMessage(@"「本当に新規作成を行う場合にチェック」のチェックボックスにチェックが入っていないため、新規作成は行われませんでした。");
				return;
			}

			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();

			string physicalPathForMain, physicalPathForExt;
			physicalPathForMain = FileLayout.GetPublicDirectoryForMain(dirInfo.MagSiteManDataRoot, newMagSiteID);
			physicalPathForExt = FileLayout.GetPublicDirectoryForExternal(dirInfo.MagSiteManDataRoot, newMagSiteID);

			// The IIS virtual directory is created first. A false result is reported as an alias
			// already in use, and in that case no files are copied and no site is recorded.
			Boolean result = IIS.CreateDir(@"localhost", DropDownListWebSites.SelectedItem.Value, TextBoxNewDirAlias.Text.Trim(), physicalPathForMain, physicalPathForExt);
			if (!result) {
				setWarnMessage("指定された仮想ディレクトリのalias名は既に使用されています。新規作成は行われませんでした。");
				return;
			}

			newCommon(dirInfo, physicalPathForMain, physicalPathForExt, newMagSiteID, DropDownListVersionListForNewDir.SelectedItem.Value, TextBoxNewDirMasterID.Text.Trim());
			siteList.AddVirtualDirectory(newMagSiteID, DropDownListWebSites.SelectedItem.Value, TextBoxNewDirAlias.Text.Trim());

			// SiteList.Update persists the new entry; the reloads that follow use the same
			// in-memory SiteList that already contains it.
			siteList.Update();
			clearChecks(Controls);
			reloadNewID(siteList);
			reloadSiteList(dirInfo, siteList);
			TextBoxNewDirMasterID.Text = "";
			TextBoxNewDirAlias.Text = "";
			DropDownListWebSites.SelectedIndex = 0;
			// Resetting to index 0 selects the newest version, because createVersionList lists
			// versions newest first.
			DropDownListVersionListForNewDir.SelectedIndex = 0;

			setNormalMessage("新規仮想ディレクトリへサイトの新規作成を行いました。");
		}

		/// <summary>
		/// Follows the same check order as ButtonNewDir_Click, with host header and port in place
		/// of alias and target web site.
		/// </summary>
		private void ButtonNewSite_Click (object sender, System.EventArgs e) {

			if (TextBoxMagSiteIDForNewSite.Text.Trim().Length == 0) {
				setWarnMessage("管理IDが入力されていません。新規作成は行われませんでした。");
				return;
			}

			string newMagSiteID = TextBoxMagSiteIDForNewSite.Text.Trim();
			if (!Util.IsValidID(newMagSiteID)) {
				setWarnMessage(TextBoxMagSiteIDForNewSite.Text + "は、管理IDとして不適当です。1文字以上の半角英数字のみで記述してください。新規作成は行われませんでした。");
				return;
			}

			SiteList siteList = new SiteList();
			if (siteList.IsSiteID(newMagSiteID)) {
				setWarnMessage("管理ID: " + newMagSiteID + "は、既に使用されています。別のIDを指定してください。なお、アルファベット大文字小文字は区別されません。新規作成は行われませんでした。");
				return;
			}

			if (TextBoxNewSiteMasterID.Text.Trim().Length == 0) {
				setWarnMessage("マスター認証IDが入力されていません。新規作成は行われませんでした。");
				return;
			}

			if (TextBoxHostHeader.Text.Trim().Length == 0) {
				setWarnMessage("ホストヘッダーが入力されていません。新規作成は行われませんでした。");
				return;
			}

			if (TextBoxPortNumber.Text.Trim().Length == 0) {
				setWarnMessage("ポート番号が入力されていません。新規作成は行われませんでした。");
				return;
			}

			ushort portNumber;
			try {
				// UInt16.Parse limits the port to 0–65535. Non-numeric text such as "8o" raises
				// FormatException, while "70000" or "-1" raise OverflowException. Both get the
				// same warning.
				portNumber = UInt16.Parse(TextBoxPortNumber.Text.Trim());
			} catch (FormatException) {
				setWarnMessage("ポート番号は半角数字を用いて、0～65535の範囲の整数として入力しなければなりません。新規作成は行われませんでした。");
				return;
			} catch (OverflowException) {
				setWarnMessage("ポート番号は半角数字を用いて、0～65535の範囲の整数として入力しなければなりません。新規作成は行われませんでした。");
				return;
			}

			if (DropDownListVersionListForNewSite.SelectedItem == null) {
				setWarnMessage("MagSiteバージョンが指定されていません。新規作成は行われませんでした。");
				return;
			}

			if (!CheckBoxNewSite.Checked) {
				setWarnMessage(@"「本当に新規作成を行う場合にチェック」のチェックボックスにチェックが入っていないため、新規作成は行われませんでした。");
				return;
			}

			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			string physicalPathForMain, physicalPathForExt;
			physicalPathForMain = FileLayout.GetPublicDirectoryForMain(dirInfo.MagSiteManDataRoot, newMagSiteID);
			physicalPathForExt = FileLayout.GetPublicDirectoryForExternal(dirInfo.MagSiteManDataRoot, newMagSiteID);

			// Unlike the virtual-directory case, the files are laid out before IIS is asked to
			// create the site.
			newCommon(dirInfo, physicalPathForMain, physicalPathForExt, newMagSiteID, DropDownListVersionListForNewSite.SelectedItem.Value, TextBoxNewSiteMasterID.Text.Trim());
			// The integer returned by IIS.CreateSite is stored as the site number, which
			// ButtonRemoveSite_Click later passes to IIS.DeleteSite.
			int result = IIS.CreateSite(@"localhost", TextBoxHostHeader.Text.Trim(), portNumber, physicalPathForMain, physicalPathForExt);

			siteList.AddVirtualWebSite(newMagSiteID, TextBoxHostHeader.Text.Trim(), portNumber.ToString(), result.ToString());

			siteList.Update();
			clearChecks(Controls);
			reloadNewID(siteList);
			reloadSiteList(dirInfo, siteList);
			// The new IIS site becomes a possible target for virtual directories, so the web site
			// dropdown is rebuilt too.
			createWebSiteList();
			TextBoxNewSiteMasterID.Text = "";
			TextBoxHostHeader.Text = "";
			TextBoxPortNumber.Text = "80";
			DropDownListVersionListForNewSite.SelectedIndex = 0;

			setNormalMessage("仮想サイトの新規作成を行いました。");
		}

		private void ButtonRemoveSite_Click (object sender, System.EventArgs e) {
			if (ListBoxList.SelectedItem == null) {
				setWarnMessage("削除するMagSiteサイトが指定されていません。削除は行われませんでした。");
				return;
			}

			if (!CheckBoxConfirmToRemoveSite.Checked) {
				setWarnMessage(@"「本当に削除を行う場合にチェック」のチェックボックスにチェックが入っていないため、削除は行われませんでした。");
				return;
			}

			// The selected ID is matched against the stored list ignoring case via ToLower. The
			// first match is taken, and an ID no longer in the list only produces a warning.
			string target = ListBoxList.SelectedItem.Value;
			SiteList siteList = new SiteList();
			SiteList.VirtualInfo toDelete = null;
			foreach (SiteList.VirtualInfo elem in siteList.GetList()) {
				if (elem.SiteID.ToLower() == target.ToLower()) {
					toDelete = elem;
					break;
				}
			}
			if (toDelete == null) {
				setWarnMessage("管理ID: " + target + "は、管理情報に登録されていません。削除は行われませんでした。");
				return;
			}
			// The IIS entry is removed according to its kind: a virtual directory by web site and
			// alias, a web site by its stored site number. The list entry is deleted afterwards.
			if (toDelete is SiteList.VirtualDirectoryInfo) {
				IIS.DeleteDir(@"localhost", ((SiteList.VirtualDirectoryInfo) toDelete).TargetWebSite, ((SiteList.VirtualDirectoryInfo) toDelete).DirectoryAlias);
			} else {
				IIS.DeleteSite(@"localhost", ((SiteList.VirtualWebSiteInfo) toDelete).SiteNumber);
			}
			siteList.Delete(toDelete.SiteID);
			siteList.Update();

			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			reloadSiteList(dirInfo, siteList);
			clearChecks(Controls);
			// Site files are not deleted; the message lists the private and public directories
			// that remain, so the operator can back them up or remove them.
			string message = "削除が完了しました。\r\n以下のディレクトリは削除されずに残されています。これを保存するかこのまま消去するか決定後にバックアップまたは削除を行ってください。\r\n" + FileLayout.GetPrivateDirectory(dirInfo.MagSiteManDataRoot, toDelete.SiteID) + "\r\n\r\n" + FileLayout.GetPublicDirectory(dirInfo.MagSiteManDataRoot, toDelete.SiteID) + "\r\n";
			setNormalMessage(message);
		}

		/// <summary>
		/// Copies the selected version's master tree over the chosen site's public main directory.
		/// The site list is then rebuilt so the version text, which comes from the copied
		/// version.xml, shows the new value.
		/// </summary>
		private void ButtonVersionUpOne_Click (object sender, System.EventArgs e) {
			if (ListBoxVersionList.SelectedItem == null) {
				setWarnMessage("バージョンが指定されていません。バージョンアップは行われませんでした。");
				return;
			}
			if (DropDownListVersionUpTarget.SelectedItem == null) {
				setWarnMessage("バージョン対象MagSiteサイトが指定されていません。バージョンアップは行われませんでした。");
				return;
			}

			if (!CheckBoxVersionUp.Checked) {
				setWarnMessage(@"「本当にバージョンアップする場合にチェック」のチェックボックスにチェックが入っていないため、バージョンアップは行われませんでした。");
				return;
			}
			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			string siteID = DropDownListVersionUpTarget.SelectedItem.Value;
			string targetDir = FileLayout.GetPublicDirectoryForMain(dirInfo.MagSiteManDataRoot, siteID);
			string sourceDir = FileLayout.GetMasterDirectoryWithoutCreateDirectory(dirInfo.MagSiteManDataRoot, ListBoxVersionList.SelectedItem.Value);
			Util.RecursiveFileCopy(sourceDir, targetDir);

			SiteList siteList = new SiteList();
			reloadSiteList(dirInfo, siteList);
			clearChecks(Controls);
			setNormalMessage("バージョンアップが行われました。");
		}

		private void ButtonVersionUpAll_Click (object sender, System.EventArgs e) {
			if (ListBoxVersionList.SelectedItem == null) {
				setWarnMessage("バージョンが指定されていません。バージョンアップは行われませんでした。");
				return;
			}

			if (!CheckBoxVersionUpAll.Checked) {
				setWarnMessage(@"「本当にバージョンアップする場合にチェック」のチェックボックスにチェックが入っていないため、バージョンアップは行われませんでした。");
				return;
			}
			DeployDirectoryInformations dirInfo = new DeployDirectoryInformations();
			SiteList siteList = new SiteList();
			// Each recorded site, of either kind, gets the same selected master tree copied over
			// its public main directory, one site after another. An exception from one copy stops
			// the loop, leaving later sites on their old version.
			foreach (SiteList.VirtualInfo elem in siteList.GetList()) {
				string targetDir = FileLayout.GetPublicDirectoryForMain(dirInfo.MagSiteManDataRoot, elem.SiteID);
				string sourceDir = FileLayout.GetMasterDirectoryWithoutCreateDirectory(dirInfo.MagSiteManDataRoot, ListBoxVersionList.SelectedItem.Value);
				Util.RecursiveFileCopy(sourceDir, targetDir);
			}

			reloadSiteList(dirInfo, siteList);
			clearChecks(Controls);
			setNormalMessage("全サイトのバージョンアップが行われました。");
		}
	}
}
