<%@ WebService Language="C#" Class="MagSiteDist" %>
// Stand-in for the MagSiteDist distribution server: serves the <version>.zip archives beside this
// file, with each version's readme <version>.txt.
using System;
using System.Collections;
using System.IO;
using System.Web.Services;

[WebService(Namespace="http://tempuri.org/")]
public class MagSiteDist : WebService
{
	[WebMethod]
	public string[] GetVersionList()
	{
		ArrayList versions = new ArrayList();
		foreach(string zip in Directory.GetFiles(Path.GetDirectoryName(Context.Request.PhysicalPath) , "*.zip"))
			versions.Add(Path.GetFileNameWithoutExtension(zip));
		return (string[])versions.ToArray(typeof(string));
	}

	[WebMethod]
	public string GetNewestVersion()
	{
		string newest = null;
		foreach(string version in GetVersionList()) {
			if(newest == null || decimal.Parse(version) > decimal.Parse(newest))
				newest = version;
		}
		return newest;
	}

	[WebMethod]
	public string GetArchiveUrl(string version)
	{
		return new Uri(Context.Request.Url , version + ".zip").ToString();
	}

	[WebMethod]
	public string GetReadmeUrl(string version)
	{
		return new Uri(Context.Request.Url , version + ".txt").ToString();
	}
}
