using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriroRia.Tests
{
	public class LauncherTests
	{
		static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory;
		/// <summary>
		/// Matches the log's time prefix: two 2-digit fields and a 4-digit field joined by dashes,
		/// then hh:mm:ss and one space.
		/// </summary>
		const string Stamp = @"\d{2}-\d{2}-\d{4} \d{2}:\d{2}:\d{2} ";

		static string NewFolder()
		{
			string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
			return _folder;
		}

		static string Launch(string folder, string home, string script)
		{
			var _info = new ProcessStartInfo("mono", "BriroRia.exe") { WorkingDirectory = folder, UseShellExecute = false };
			_info.EnvironmentVariables["HOME"] = home;
			_info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process _launcher = Process.Start(_info))
			{
				// Waits at most 60 s for the launcher itself.
				Assert.True(_launcher.WaitForExit(60000));
			}
			string _log = Path.Combine(folder, "acadlt.log");
			// Then polls up to 300 times at 100 ms, because the CAD process may still be writing.
			// The script path must be directly followed by the ai_startapp line, so an earlier
			// run's entry for another script does not end the wait.
			for (int i = 0; i < 300 && !(File.Exists(_log) && File.ReadAllText(_log).Contains(script + Environment.NewLine + "command ai_startapp")); i++)
				Thread.Sleep(100);
			return File.ReadAllText(_log);
		}

		[Fact]
		public void LaunchStartsCadWithStartupScriptThenGeneratedScript()
		{
			string _folder = NewFolder(), _home = NewFolder();
			foreach (string _name in new[] { "BriroRia.exe", "startup.scr" })
				File.Copy(Path.Combine(OutputFolder, _name), Path.Combine(_folder, _name));
			// Two '$'-separated entries, the first naming a folder that does not exist. The
			// trailing '/' is trimmed so the install log line checked below matches the path
			// exactly.
			File.WriteAllText(Path.Combine(_folder, "IxdeRoBRAND.in"), "/nowhere$old$1\n" + OutputFolder.TrimEnd('/') + "$user$123\n");

			Assert.Contains(@"\startup.scr" + Environment.NewLine + "command ai_startapp", Launch(_folder, _home, @"\startup.scr"));
			Assert.True(File.Exists(Path.Combine(_folder, "QuaroLioValidate")));
			Assert.Matches(Stamp + "Install step ran, mode Install, CAD folder " + Regex.Escape(OutputFolder.TrimEnd('/')), File.ReadAllText(Path.Combine(_folder, "InstallLog.txt")));

			// Reuses the folder from the first launch; this time CAD must get
			// startupnomnuload.scr, which the launcher writes into the folder.
			Assert.Contains(@"\startupnomnuload.scr" + Environment.NewLine + "command ai_startapp", Launch(_folder, _home, @"\startupnomnuload.scr"));
			Assert.True(File.Exists(Path.Combine(_folder, "startupnomnuload.scr")));
		}

		[Fact]
		public void InstallStepRecordsCadFolderAndSerialKey()
		{
			Vars.pslpath = NewFolder();
			new Regfun().doInstall(@"C:\CAD", "SERIAL-42");
			Assert.Equal(@"C:\CAD", Program.ReadValue(Registry.CurrentUser, @"Software\QuaroLio\Settings", "CADProgram"));
			Assert.Equal("SERIAL-42", Program.ReadValue(Registry.CurrentUser, @"Software\QuaroLio\Settings", "SerialKey"));
		}

		[Fact]
		public void WriteLogAppendsStampedMessageToInstallLog()
		{
			Vars.pslpath = NewFolder();
			LogBL.WriteLog("first");
			LogBL.WriteLog("second");
			// Each entry is a newline, the stamped message and another newline, so two calls leave
			// a blank line between entries.
			Assert.Matches("\n" + Stamp + "first\r?\n\r?\n" + Stamp + "second\r?\n$", File.ReadAllText(Path.Combine(Vars.pslpath, "InstallLog.txt")));
		}

		[Theory]
		[InlineData("")]
		[InlineData("/no/such/folder")]
		public void WriteLogFallsBackToStartupFolder(string pslpath)
		{
			Vars.pslpath = pslpath;
			// A fresh GUID tells this run's entry apart in a fallback file shared across runs.
			string _message = Guid.NewGuid().ToString();
			LogBL.WriteLog(_message);
			Assert.Matches(Stamp + _message, File.ReadAllText(Path.Combine(Application.StartupPath, "Installlog_AccessChk.txt")));
		}

		[Fact]
		public void ReadValueGivesNullForMissingKeyOrValueAndWhatWriteValueStored()
		{
			// A unique subkey keeps the first null check from seeing an earlier run's value.
			string _subKey = @"Software\QuaroLio\Test" + Guid.NewGuid().ToString("N");
			Assert.Null(Program.ReadValue(Registry.CurrentUser, _subKey, "Name"));
			Program.WriteValue(Registry.CurrentUser, _subKey, "Name", "value");
			Assert.Null(Program.ReadValue(Registry.CurrentUser, _subKey, "Other"));
			Assert.Equal("value", Program.ReadValue(Registry.CurrentUser, _subKey, "Name"));
			Registry.CurrentUser.DeleteSubKeyTree(_subKey);
		}
	}
}
