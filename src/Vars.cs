using System;

namespace BriroRia
{
	/// <summary>
	/// Values shared by the launcher, the install step and the log.
	/// </summary>
	public static class Vars
	{
		public static string pslpath = string.Empty;
		public static InstallMode InstallMode;
		public static readonly bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
	}
	public enum InstallMode
	{
		Install
	}
}
