/*
 * Creates a zip archive from the files in a directory that match a filter, optionally including
 * subdirectories, using SharpZipLib's FastZip.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace WebBudget
{
	public sealed class Zipper
	{
		public static void compress(string zipFileName, string sourceDirectory, bool recurse, string fileFilter)
		{
			FastZip zr = new FastZip();
			zr.CreateZip(zipFileName, sourceDirectory, recurse, fileFilter);
		}
	}
}
