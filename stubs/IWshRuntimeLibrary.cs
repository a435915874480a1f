// Stand-in for the Windows Script Host object model (the COM library IWshRuntimeLibrary),
// which does not exist outside Windows. It holds only the members the viewer calls:
// WshShellClass.CreateShortcut(path) gives a shortcut for that path, and Save() writes
// a shortcut file there (in desktop entry form) holding the target, arguments and icon set.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShell
	{
		object CreateShortcut(string PathLink);
	}

	public interface IWshShortcut
	{
		string Arguments { get; set; }
		string TargetPath { get; set; }
		string IconLocation { get; set; }
		void Save();
	}

	public class WshShellClass : IWshShell
	{
		public object CreateShortcut(string PathLink)
		{
			return new WshShortcut(PathLink);
		}
	}

	class WshShortcut : IWshShortcut
	{
		string path;

		public WshShortcut(string path)
		{
			this.path = path;
		}

		public string Arguments { get; set; }
		public string TargetPath { get; set; }
		public string IconLocation { get; set; }

		public void Save()
		{
			File.WriteAllText(path, "[Desktop Entry]\nType=Application\nName=" + Path.GetFileNameWithoutExtension(path)
				+ "\nExec=" + TargetPath + " " + Arguments + "\nIcon=" + IconLocation + "\n");
		}
	}
}
