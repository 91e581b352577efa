<%@ Page language="c#" Codebehind="Download.aspx.cs" AutoEventWireup="false" Inherits="MagSiteMan1.Download" %>
<!DOCTYPE html>
<html>
<head>
	<meta charset="utf-8">
	<title>MagSiteMan1 ダウンロード</title>
	<style>.warn { color: red; } .normal { color: green; }</style>
</head>
<body>
<form id="FormDownload" method="post" runat="server">
	<h1><asp:Label id="LabelMyName" runat="server" /></h1>
	<asp:Label id="LabelMessages" runat="server" />

	<h2>MagSiteDistサーバのバージョン</h2>
	<p><asp:ListBox id="ListBoxVersionList" runat="server" Rows="8" /></p>
	<p><asp:CheckBox id="CheckBoxOverwrite" runat="server" Text="既存バージョンが既にある場合は削除してから再ダウンロードする" /></p>
	<p><asp:Button id="ButtonDownload" runat="server" Text="ダウンロード" />
		<asp:Button id="ButtonViewReadme" runat="server" Text="readmeを見る" /></p>
	<p><a href="MagSiteMan.aspx">MagSiteMan1に戻る</a></p>
</form>
</body>
</html>
