using System;
using System.Management;
using Microsoft.Win32;
using System.Globalization;
using System.Windows.Forms;

namespace BladePCRomFont
{
	class BladePCRomFont
	{
		const string d530	= "085Ch";
		const string bc1000	= "08ACh";
		const string bc1500	= "0A18h";
		const string bc2000	= "0A84h";
		const string bc2500	= "0A84h";

		/// <summary>
		/// Retrieves a WMI value. Mostly used to read a Class's attributes.
		/// </summary>
		/// <param name="WMINameSpace">WMI Namespace to look in.</param>
		/// <param name="WMIClass">WMI Class to look in.</param>
		/// <param name="VariableName">WMI Attribute to look for.</param>
		/// <returns>WMI Attribute value</returns>
		public static string GetWMIValue(string WMINameSpace, string WMIClass, string VariableName)
		{
			try
			{
				ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(WMINameSpace, "select * from " + WMIClass);
				foreach (ManagementBaseObject objMgmt in objSearcher.Get())
				{
					// Only the first instance is read. A missing attribute or a null value throws
					// here, and the method then returns "".
					return objMgmt[VariableName].ToString();
				}
			}
			catch (Exception) { }

			return "";
		}

		/// <summary>
		/// Sets a registry value. If any part of the function fails, nothing happens.
		/// </summary>
		/// <param name="rk">Registry hive to work on.</param>
		/// <param name="SubKeyName">SubKey name in the registry hive (should probably start with 'Software\..')</param>
		/// <param name="ValueName">Name of the registry value to set.</param>
		/// <param name="Value">New value of the registry value.</param>
		public static void SetRegValue(RegistryKey rk, string SubKeyName, string ValueName, string Value)
		{
			try
			{
				// The key is opened writable so SetValue can succeed. Failures, such as missing
				// rights on HKLM, are ignored without notice.
				RegistryKey subKey = rk.OpenSubKey(SubKeyName, true);
				if (subKey == null)
					subKey = rk.CreateSubKey(SubKeyName);

				if (subKey != null)
				{
					subKey.SetValue(ValueName, Value);
					subKey.Close();
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Deletes a registry value if it exists. If any part of the function fails, nothing happens.
		/// </summary>
		/// <param name="rk">Registry hive to work on.</param>
		/// <param name="SubKeyName">SubKey name in the registry hive (should probably start with 'Software\..')</param>
		/// <param name="ValueName">Name of the registry value to delete.</param>
		public static void DeleteRegValue(RegistryKey rk, string SubKeyName, string ValueName)
		{
			try
			{
				RegistryKey subKey = rk.OpenSubKey(SubKeyName, true);
				if (subKey == null)
				{
					// We don't need to delete it, so return
					return;
				}

				if (subKey != null)
				{
					// DeleteValue throws when the value does not exist, and the catch below
					// swallows that.
					subKey.DeleteValue(ValueName);
					subKey.Close();
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Compares two system board IDs, ignoring case, leading '0' and 'X' characters
		/// and trailing 'H' characters.
		/// </summary>
		/// <param name="s1">First string to compare- should the system board's motherboard ID reported by WMI.</param>
		/// <param name="s2">Second string to compare.</param>
		/// <returns>True if the two ID's are the same; false otherwise.</returns>
		static bool SysBrdIDCompare(string s1, string s2)
		{
			char[] trailingChars = { 'H' };
			char[] leadingChars = { '0', 'X' };

			s1 = s1.ToUpper(CultureInfo.CurrentCulture);
			// Example: "085Ch" and "85C" both become "85C". TrimStart removes any run of '0' and
			// 'X', so "0X085C" also becomes "85C".
			s1 = s1.TrimStart(leadingChars);
			s1 = s1.TrimEnd(trailingChars);

			s2 = s2.ToUpper(CultureInfo.CurrentCulture);
			s2 = s2.TrimStart(leadingChars);
			s2 = s2.TrimEnd(trailingChars);

			return (s1.CompareTo(s2) == 0);
		}

		static void SetSystemBoardSpecific()
		{
			/*
			 * This function sets the registry settings specific to certain system boards
			 * which require them.
			 */

			string osVersion = GetWMIValue("root\\cimv2", "win32_OperatingSystem", "Version");
			bool isXP = osVersion == "5.1.2600";
			// If the WMI query fails, osVersion is "", so neither flag is set and the Run entry
			// below is still written.
			bool isVista = osVersion.StartsWith("6.0.");

			if (isVista) // Vista
			{
				DeleteRegValue(
					Registry.LocalMachine,
					@"Software\Microsoft\Windows\CurrentVersion\Run",
					"RomFontPointers"
				);
				// Vista only removes the Run entry and returns, so the entry is never written
				// there.
				return;
			}
			else if (isXP) // XP
			{
				// Check system board; if any of those models, we remove the old RomFontPointers entry
				string SystemBoardID = GetWMIValue("root\\cimv2", "win32_BaseBoard", "Product").ToUpper(CultureInfo.CurrentCulture);
				if ((SysBrdIDCompare(SystemBoardID, d530))
					|| (SysBrdIDCompare(SystemBoardID, bc1000))
					|| (SysBrdIDCompare(SystemBoardID, bc1500)))
				{
					DeleteRegValue(
						Registry.LocalMachine,
						@"SYSTEM\CurrentControlSet\Control\WOW",
						"RomFontPointers"
					);
				}
			}

			// Reached on XP for any board and on every other OS except Vista, including when the
			// version could not be read. This registers the executable to run at each logon.
			SetRegValue(
				Registry.LocalMachine,
				@"Software\Microsoft\Windows\CurrentVersion\Run",
				"RomFontPointers",
				Application.ExecutablePath
			);
		}

		static void Main()
		{
			SetSystemBoardSpecific();
		}
	}
}
