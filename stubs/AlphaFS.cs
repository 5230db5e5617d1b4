// Stand-in for the AlphaFS package (Alphaleonis.Win32.Filesystem), which calls into Windows'
// kernel32 and cannot run under Mono. Off Windows the Launcher compiles this file instead: the two
// members that Form1 calls, handing on to System.IO.File.
namespace Alphaleonis.Win32.Filesystem
{
	public static class File
	{
		public static string ReadAllText(string path)
		{
			return System.IO.File.ReadAllText(path);
		}
		
		public static void WriteAllText(string path, string contents)
		{
			System.IO.File.WriteAllText(path, contents);
		}
	}
}
