/*
 * Reads the CAD folder, user name and serial key from a settings file beside the executable, then
 * runs the add-on install step with that folder and key. After that it starts the CAD program with
 * a startup script. A per-user registry flag picks the script: the first launch uses the shipped
 * startup.scr and sets the flag, and later launches write and use a generated script. LogBL
 * appends timestamped messages to a log file.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BriroRia
{
	/// <summary>
	/// Serializable bag of string properties with no behaviour of its own.
	/// </summary>
	[Serializable()]
	public class IxdeRoRegistry
	{
		public string Black
		{
			get;
			set;
		}
		public string CADProgram
		{
			get;
			set;
		}

		public string Address
		{
			get;
			set;
		}

		public string CompanyName
		{
			get;
			set;
		}

		public string DaysLeft
		{
			get;
			set;
		}

		public string Email
		{
			get;
			set;
		}

		public string Install
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}

		public string Phone
		{
			get;
			set;
		}

		public string Registered
		{
			get;
			set;
		}

		public string SerialKey
		{
			get;
			set;
		}

		public string Use
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		public string WindowsUserName
		{
			get;
			set;
		}
	}
	public class LogBL
	{
		/// <summary>
		/// Appends the message after a blank line and a dd-MM-yyyy HH:mm:ss timestamp. If
		/// Vars.pslpath is empty it writes to Installlog_AccessChk.txt in the startup folder,
		/// otherwise to InstallLog.txt in that folder.
		/// </summary>
		public static void WriteLog(string msg)
		{
			string path = string.Empty;
			if (Vars.pslpath == string.Empty)
			{
				path = Application.StartupPath + "\\Installlog_AccessChk.txt";
			}
			else
			{
				path = Vars.pslpath + "\\InstallLog.txt";
			}
			try
			{
				using (System.IO.FileStream _stream = new System.IO.FileStream(path, System.IO.FileMode.Append))
				{
					using (var _sWriter = new System.IO.StreamWriter(_stream, System.Text.Encoding.UTF8))
					{
						_sWriter.WriteLine(Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " " + msg);
					}
				}
			}
			catch (Exception)
			{
				// Any failure on the first path falls back to the startup-folder file; an
				// exception here reaches the caller.
				path = Application.StartupPath + "\\Installlog_AccessChk.txt";
				using (System.IO.FileStream _stream = new System.IO.FileStream(path, System.IO.FileMode.Append))
				{
					using (var _sWriter = new System.IO.StreamWriter(_stream, System.Text.Encoding.UTF8))
					{
						_sWriter.WriteLine(Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " " + msg);
					}
				}
			}
		}
	}
	static class Program
	{
		/// <summary>
		///  The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				ProcessStartInfo _acadpathinfo = new ProcessStartInfo();
				string _acadpath = string.Empty, _username = string.Empty, _serialkey = string.Empty;
				using (System.IO.StreamReader _sr = new System.IO.StreamReader(Application.StartupPath + "\\IxdeRoBRAND.in"))
				{
					string ln;
					// Each line has the form folder$user$serial, and each line overwrites the
					// previous values, so only the last line counts. For example, "C:\CAD$u$123"
					// gives FileName C:\CAD\acadlt.exe and serial 123.
					while ((ln = _sr.ReadLine()) != null)
					{
						try
						{
							_acadpathinfo.FileName = ln.Trim().Split('$')[0] + "\\acadlt.exe";
							_acadpath = ln.Trim().Split('$')[0];
							_username = ln.Trim().Split('$')[1];
							_serialkey = ln.Trim().Split('$')[2];
						}
						catch (Exception ex)
						{
							// A line with fewer than three $-separated fields throws on the index,
							// so the launcher shows the error and stops before installing.
							MessageBox.Show(ex.Message + " " + ex.StackTrace);
							Environment.Exit(0);
						}
					}
				}
				// Creates QuaroLioValidate in the startup folder, or empties it if it exists,
				// before the install step runs.
				System.IO.TextWriter tw = new System.IO.StreamWriter(Application.StartupPath + "\\QuaroLioValidate");
				tw.Close();
				// Set before doInstall so later WriteLog calls target InstallLog.txt in the
				// startup folder.
				Vars.pslpath = Application.StartupPath;
				var _regfun = new Regfun();
				Vars.InstallMode = InstallMode.Install;
				_regfun.doInstall(_acadpath, _serialkey);
				string _menuloaded = ReadValue(Registry.CurrentUser, @"Software\QuaroLio\Settings", "MenuLoaded");
				// A missing value or anything other than "true" counts as the first launch.
				if (_menuloaded == null || _menuloaded != "true")
				{
					if (Vars.Is64BitOperatingSystem)
						_acadpathinfo.Arguments = " /b " + '"' + Application.StartupPath + @"\startup.scr" + '"';
					else
						_acadpathinfo.Arguments = " /b " + '"' + Application.StartupPath + @"\startup.scr" + '"';
					WriteValue(Registry.CurrentUser, @"Software\QuaroLio\Settings", "MenuLoaded", "true");
				}
				else
				{
					// Rewritten on every later launch, so edits to this script do not survive.
					System.IO.TextWriter twnew = new System.IO.StreamWriter(Application.StartupPath + "\\startupnomnuload.scr");
					twnew.WriteLine("ai_startapp");
					twnew.WriteLine("brandui.exe");
					twnew.WriteLine("insunits 4");
					twnew.WriteLine("menubar 1");
					twnew.WriteLine("-insert HDBrandLine 0,0 1 1 0");
					twnew.Close();
					// The script path is quoted so a startup folder containing spaces stays one
					// argument after /b.
					_acadpathinfo.Arguments = " /b " + '"' + Application.StartupPath + @"\startupnomnuload.scr" + '"';
					if (Vars.Is64BitOperatingSystem)
						_acadpathinfo.Arguments = " /b " + '"' + Application.StartupPath + @"\startupnomnuload.scr" + '"';
					else
						_acadpathinfo.Arguments = " /b " + '"' + Application.StartupPath + @"\startupnomnuload.scr" + '"';
				}
				Process.Start(_acadpathinfo);
				Application.Exit();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + " " + ex.StackTrace);
			}
		}
		public static void WriteValue(RegistryKey regGroup, string subKey, string KeyName, object Value)
		{
			// CreateSubKey opens the key or creates it if it is missing. Errors from SetValue are
			// ignored, so the launch goes ahead either way.
			RegistryKey rk = regGroup.CreateSubKey(subKey);
			if (rk != null)
			{
				try
				{
					rk.SetValue(KeyName, Value);
					rk.Close();
				}
				catch
				{
				}
			}
		}
		public static string ReadValue(RegistryKey regGroup, string subKey, string keyName)
		{
			RegistryKey rk = regGroup.OpenSubKey(subKey);
			if (rk == null)
				return null;
			try
			{
				// A missing value makes GetValue return null, and the resulting exception is
				// turned into null, just as for a missing key.
				return rk.GetValue(keyName).ToString();
			}
			catch
			{
				return null;
			}
			finally
			{
				rk.Close();
			}
		}
	}
}
