// Stand-in for the outside library AZipWrapper: hands on to the framework's ZipFile.
using System.IO.Compression;

namespace AZipWrapper
{
	public class ZipWrapper
	{
		public static void UnzipDirectory(string targetDirectory , string zipFileName)
		{
			ZipFile.ExtractToDirectory(zipFileName , targetDirectory);
		}
	}
}
