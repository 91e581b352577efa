<%@ Page language="c#" Codebehind="MagSiteMan.aspx.cs" AutoEventWireup="false" Inherits="MagSiteMan1.MagSiteMan" %>
<!DOCTYPE html>
<html>
<head>
	<meta charset="utf-8">
	<title>MagSiteMan1</title>
	<style>.warn { color: red; } .normal { color: green; }</style>
</head>
<body>
<form id="FormMagSiteMan" method="post" runat="server">
	<h1><asp:Label id="LabelMyName" runat="server" /></h1>
	<asp:Label id="LabelMessages" runat="server" />

	<h2>設定</h2>
	<p>各種ファイルを保存するディレクトリ: <asp:TextBox id="TextBoxMagSiteRoot" runat="server" Columns="60" /></p>
	<p>MagSiteDistサーバのURL: <asp:TextBox id="TextBoxDistURL" runat="server" Columns="60" /></p>
	<p><asp:CheckBox id="CheckBoxChangeDirs" runat="server" Text="本当に設定を変更する場合にチェック" />
		<asp:Button id="ButtonChangeDirs" runat="server" Text="設定を変更" /></p>

	<asp:Panel id="PanelMainSettings" runat="server">
		<h2>ダウンロード済みバージョン</h2>
		<p><a href="Download.aspx">MagSiteDistサーバからダウンロード</a></p>
		<p><asp:ListBox id="ListBoxVersionList" runat="server" Rows="5" /></p>

		<h2>仮想ディレクトリにサイトを新規作成</h2>
		<p>管理ID: <asp:TextBox id="TextBoxMagSiteIDForNewDir" runat="server" /></p>
		<p>マスター認証ID: <asp:TextBox id="TextBoxNewDirMasterID" runat="server" /></p>
		<p>Webサイト: <asp:DropDownList id="DropDownListWebSites" runat="server" /></p>
		<p>仮想ディレクトリのalias名: <asp:TextBox id="TextBoxNewDirAlias" runat="server" /></p>
		<p>MagSiteバージョン: <asp:DropDownList id="DropDownListVersionListForNewDir" runat="server" /></p>
		<p><asp:CheckBox id="CheckBoxNewDir" runat="server" Text="本当に新規作成を行う場合にチェック" />
			<asp:Button id="ButtonNewDir" runat="server" Text="新規作成" /></p>

		<h2>仮想サイトを新規作成</h2>
		<p>管理ID: <asp:TextBox id="TextBoxMagSiteIDForNewSite" runat="server" /></p>
		<p>マスター認証ID: <asp:TextBox id="TextBoxNewSiteMasterID" runat="server" /></p>
		<p>ホストヘッダー: <asp:TextBox id="TextBoxHostHeader" runat="server" /></p>
		<p>ポート番号: <asp:TextBox id="TextBoxPortNumber" runat="server" Text="80" /></p>
		<p>MagSiteバージョン: <asp:DropDownList id="DropDownListVersionListForNewSite" runat="server" /></p>
		<p><asp:CheckBox id="CheckBoxNewSite" runat="server" Text="本当に新規作成を行う場合にチェック" />
			<asp:Button id="ButtonNewSite" runat="server" Text="新規作成" /></p>

		<h2>サイト一覧</h2>
		<p><asp:ListBox id="ListBoxList" runat="server" Rows="8" /></p>
		<p><asp:CheckBox id="CheckBoxConfirmToRemoveSite" runat="server" Text="本当に削除を行う場合にチェック" />
			<asp:Button id="ButtonRemoveSite" runat="server" Text="削除" /></p>

		<h2>バージョンアップ (ダウンロード済みバージョンから選択)</h2>
		<p>対象サイト: <asp:DropDownList id="DropDownListVersionUpTarget" runat="server" />
			<asp:CheckBox id="CheckBoxVersionUp" runat="server" Text="本当にバージョンアップする場合にチェック" />
			<asp:Button id="ButtonVersionUpOne" runat="server" Text="このサイトをバージョンアップ" /></p>
		<p><asp:CheckBox id="CheckBoxVersionUpAll" runat="server" Text="本当にバージョンアップする場合にチェック" />
			<asp:Button id="ButtonVersionUpAll" runat="server" Text="全サイトをバージョンアップ" /></p>
	</asp:Panel>
</form>
</body>
</html>
