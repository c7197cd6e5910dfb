using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace BladePCRomFont.Tests
{
	/// <summary>
	/// Starts the built exe under Mono against a scratch registry and the WMI stand-in's data.
	/// </summary>
	public class BladePCRomFontTests
	{
		const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
		const string Wow = @"SYSTEM\CurrentControlSet\Control\WOW";
		const string Name = "RomFontPointers";
		static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BladePCRomFont.exe");

		static BladePCRomFontTests()
		{
			// Mono keeps the registry as files under this folder; child processes inherit the
			// variable, so the tests and the exe share one scratch store.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
		}

		static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		/// <summary>
		/// Reads and writes HKLM values through keys that are closed at once, so that the file store
		/// is written and read anew on each call rather than cached in this process.
		/// </summary>
		static void Set(string key, string value)
		{
			using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(key))
				subKey.SetValue(Name, value);
		}

		static object Get(string key)
		{
			using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(key))
				return subKey.GetValue(Name);
		}

		/// <summary>
		/// Starts the exe with WMI data for the given OS version and board (none where version is null).
		/// </summary>
		/// <returns>The exe's exit code.</returns>
		static int Start(string version, string board)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Exe + "\"") { UseShellExecute = false };
			// Each run gets a fresh, empty WMI root, so with a null version neither class file
			// exists and the stub throws on reading it.
			string cimv2 = Path.Combine(info.EnvironmentVariables["WMI_ROOT"] = NewFolder(), "root", "cimv2");
			if (version != null)
			{
				Directory.CreateDirectory(cimv2);
				File.WriteAllText(Path.Combine(cimv2, "win32_OperatingSystem"), "Version=" + version);
				File.WriteAllText(Path.Combine(cimv2, "win32_BaseBoard"), "Product=" + board);
			}
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		[Fact]
		public void RegistersItselfToStartWithWindowsWhereWmiGivesNothing()
		{
			Set(Run, "old");
			Assert.Equal(0, Start(null, null));
			// The old value is replaced with the exe's own path.
			Assert.Equal(Exe, Get(Run));
		}

		[Fact]
		public void XpRemovesWowValueOnListedBoardsOnly()
		{
			// These forms differ in case, leading zero and "0x" or "h" affixes, yet all count as
			// the listed board.
			foreach (string board in new[] { "085Ch", "0x85c", "85CH" })
			{
				Set(Wow, "old");
				Start("5.1.2600", board);
				Assert.Null(Get(Wow));
			}
			// A second run, with the value already gone, still exits 0.
			Assert.Equal(0, Start("5.1.2600", "085Ch"));
			Set(Wow, "old");
			// An unlisted board or a non-XP version leaves the value alone.
			Start("5.1.2600", "0A84h");
			Assert.Equal("old", Get(Wow));
			Start("10.0.19045", "085Ch");
			Assert.Equal("old", Get(Wow));
		}

		[Fact]
		public void VistaWithAnyServicePackRemovesRunValueAndKeepsWowValue()
		{
			foreach (string version in new[] { "6.0.6000", "6.0.6002" })
			{
				Set(Run, "old");
				Set(Wow, "old");
				Start(version, "085Ch");
				Assert.Null(Get(Run));
				Assert.Equal("old", Get(Wow));
			}
		}
	}
}
