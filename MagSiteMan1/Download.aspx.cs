/*
 * An ASP.NET Web Forms page that lets an operator choose a version listed by a remote MagSiteDist
 * web service and either download that version or open its readme. A download saves the version's
 * zip under the local master root and then expands it into a master image directory. reCreateList
 * fills the version list on the first request and again after each successful download. It marks a
 * version as ready when both its local zip and its master directory exist. Both buttons read the
 * selected item's value and reach the service through getDistributionService.
 */
namespace MagSiteMan1
{
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    public class Download : System.Web.UI.Page {
        protected System.Web.UI.WebControls.Label LabelMyName;
        protected System.Web.UI.WebControls.ListBox ListBoxVersionList;
        protected System.Web.UI.WebControls.Button ButtonDownload;
        protected System.Web.UI.WebControls.Button ButtonViewReadme;
        protected System.Web.UI.WebControls.CheckBox CheckBoxOverwrite;
        protected System.Web.UI.WebControls.Label LabelMessages;

        private void setWarnMessage( string message )
        {
            MagSiteManLib.Util.SetWarnMessage( LabelMessages, message );
        }
        private void setNormalMessage( string message )
        {
            MagSiteManLib.Util.SetNormalMessage( LabelMessages, message );
        }

        /// <summary>
        /// Creates a new proxy on each call and sets its Url to the host from the deploy settings,
        /// so the address compiled into the proxy is not used.
        /// </summary>
        private localhost.MagSiteDist getDistributionService()
        {
            localhost.MagSiteDist magSiteDist = new localhost.MagSiteDist();
            MagSiteManLib.DeployDirectoryInformations deployInfo = new MagSiteManLib.DeployDirectoryInformations();
            magSiteDist.Url = deployInfo.MagSiteDistHostURL;
            return magSiteDist;
        }
        /// <summary>
        /// A version is ready only when both the master image directory and a zip named after the
        /// version exist. For version "X", the zip checked is "X.zip" directly under the master
        /// root.
        /// </summary>
        private bool isVersionReady( string version )
        {
            MagSiteManLib.DeployDirectoryInformations deployInfo = new MagSiteManLib.DeployDirectoryInformations();
            string masterDirectory = MagSiteManLib.FileLayout.GetMasterDirectoryWithoutCreateDirectory( deployInfo.MagSiteManDataRoot, version );
            if ( !System.IO.Directory.Exists(masterDirectory) ) {
                return false;
            }
            string destZipPath = System.IO.Path.Combine( MagSiteManLib.FileLayout.GetMasterRoot(deployInfo.MagSiteManDataRoot), version + ".zip") ;
            if ( !System.IO.File.Exists(destZipPath) ) {
                return false;
            }
            // とりあえずマスターイメージと、zipがあったらOKとする。
            // まだファイルが途中ということがありうるので、本来はファイルの妥当性チェックをしたいが、チェックサムが返却されないので、やりようがない。
            return true;
        }
        /// <summary>
        /// Rebuilds the list from scratch using the service's version list and its newest version.
        /// Each entry is labelled with readiness and newest markers.
        /// </summary>
        private void reCreateList()
        {
            localhost.MagSiteDist magSiteDist = getDistributionService();
            string newestVersion = magSiteDist.GetNewestVersion();
            string[] versionList = magSiteDist.GetVersionList();
            // The versions are sorted ascending and then each one is inserted at index 0, so the
            // list ends up in reverse order. For example, ["b","a","c"] sorts to a, b, c and is
            // shown as c, b, a.
            Array.Sort( versionList );

            // Clearing first keeps entries from being duplicated when the list is rebuilt after a
            // download.
            ListBoxVersionList.Items.Clear();

            string viewString;
            foreach ( string version in versionList ) {
                viewString = MagSiteManLib.Util.BuildReadableVersionString(version);
                if ( isVersionReady(version) == true ) {
                    viewString += " 【ダウンロードと準備済み】";
                }
                if ( version == newestVersion ) {
                    viewString += " 【最新】";
                }
                // The label is only for display. The raw version string is stored as the item
                // value, and that value is what both button handlers read back.
                ListBoxVersionList.Items.Insert( 0, new ListItem(viewString, version) ); // 新しいのがが上に来る
            }
        }
        private void Page_Load(object sender, System.EventArgs e)
        {
            // On postbacks the list is not rebuilt here, so the click handlers see the item the
            // user selected.
            if ( !IsPostBack ) {
                LabelMyName.Text = MagSiteManLib.Version.FullName;
                reCreateList();
            }
        }
    
        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN : この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {    
            this.ButtonDownload.Click += new System.EventHandler(this.ButtonDownload_Click);
            this.ButtonViewReadme.Click += new System.EventHandler(this.ButtonViewReadme_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        private void ButtonDownload_Click(object sender, System.EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (ListBoxVersionList.SelectedIndex < 0 )
            {
                    setWarnMessage( "ダウンロードするバージョンが選択されていません。" );
                    return;
            }
            string version = ListBoxVersionList.Items[ListBoxVersionList.SelectedIndex].Value;

            MagSiteManLib.DeployDirectoryInformations deployInfo = new MagSiteManLib.DeployDirectoryInformations();
            string destZipPath = System.IO.Path.Combine( MagSiteManLib.FileLayout.GetMasterRoot(deployInfo.MagSiteManDataRoot), version + ".zip" );
            string masterDirectory = MagSiteManLib.FileLayout.GetMasterDirectoryWithoutCreateDirectory( deployInfo.MagSiteManDataRoot, version );
            // With overwrite checked, any existing zip and master directory are removed first.
            // File.Delete does not throw when the file is missing, so only the directory needs an
            // existence check. The box is then unchecked, so a later download will not delete
            // anything unless the user checks it again.
            if ( CheckBoxOverwrite.Checked ) {
                System.IO.File.Delete( destZipPath );
                if ( System.IO.Directory.Exists(masterDirectory) ) {
                    System.IO.Directory.Delete( masterDirectory, true );
                }
                CheckBoxOverwrite.Checked = false;
            } else {
                // Without overwrite, finding either an existing zip or an existing master
                // directory stops the download with a warning that shows the conflicting path.
                if ( System.IO.File.Exists(destZipPath) ) {
                    setWarnMessage( "指定されたバージョンの.ZIPファイルが存在します。 (" + destZipPath + ")\r\n" +
                                    "「既存バージョンが既にある場合は削除してから再ダウンロードする」をチェックしてから実行してください。" );
                    return;
                }
                if ( System.IO.Directory.Exists(masterDirectory) ) {
                    setWarnMessage( "指定されたバージョンのマスター イメージ ディレクトリが存在します。 (" + masterDirectory + ")\r\n" +
                                    "「既存バージョンが既にある場合は削除してから再ダウンロードする」をチェックしてから実行してください。" );
                    return;
                }
            }
            localhost.MagSiteDist magSiteDist = getDistributionService();
            string destHostZipUrl = magSiteDist.GetArchiveUrl( version );
            // DownloadFile blocks the request until the zip is fully written. Only then is the
            // master image created from it, so the order of these two steps matters.
            using ( System.Net.WebClient webClient = new System.Net.WebClient() ) {
                webClient.DownloadFile( destHostZipUrl, destZipPath );
            }
            MagSiteManLib.Util.CreateMasterImage( deployInfo.MagSiteManDataRoot, version, destZipPath, System.DateTime.Now );
            setNormalMessage( "ダウンロードとマスターイメージの展開が終了しました。 (" + version + ")" );

            // Rebuilding the list lets the freshly downloaded version show its ready marker.
            reCreateList();

        }

        private void ButtonViewReadme_Click(object sender, System.EventArgs e)
        {
            if (ListBoxVersionList.SelectedIndex < 0 )
            {
                    setWarnMessage( "閲覧するバージョンが選択されていません。" );
                    return;
            }
            string version = ListBoxVersionList.Items[ListBoxVersionList.SelectedIndex].Value;

            localhost.MagSiteDist magSiteDist = getDistributionService();
            string destHostReadmeUrl = magSiteDist.GetReadmeUrl( version );
            // Sends the browser to the readme address that the service returns for the selected
            // version.
            Response.Redirect( destHostReadmeUrl );

        }
     }
}
