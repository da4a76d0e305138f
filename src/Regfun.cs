using Microsoft.Win32;

namespace BriroRia
{
	public class Regfun
	{
		/// <summary>
		/// The add-on install step: records the CAD folder and serial key under the launcher's
		/// per-user settings key and logs that it ran.
		/// </summary>
		public void doInstall(string acadpath, string serialkey)
		{
			Program.WriteValue(Registry.CurrentUser, @"Software\QuaroLio\Settings", "CADProgram", acadpath);
			Program.WriteValue(Registry.CurrentUser, @"Software\QuaroLio\Settings", "SerialKey", serialkey);
			LogBL.WriteLog("Install step ran, mode " + Vars.InstallMode + ", CAD folder " + acadpath);
		}
	}
}
