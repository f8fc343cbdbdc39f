/*
 * Runs the built program end to end. Each test seeds policy keys under the current user and local
 * machine roots and starts the assembly under mono with one argument, inside a fresh temp folder.
 * It then checks which keys and values remain and where autoUpdate.log was written. Clean runs in
 * both the constructor and Dispose, so every test starts and ends with those keys gone, and the
 * other test classes reuse Clean, Seed, Exists and NewFolder. Parallel runs are disabled for the
 * whole assembly because every test shares these registry keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoUpdate.Tests
{
	/// <summary>
	/// Starts the built AutoUpdate.exe under mono against the registry that the tests seed.
	/// </summary>
	public class UpdateTests : IDisposable
	{
		public const String GroupPolicyObjects = @"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects";
		public const String UserWindowsUpdate = @"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate";
		public const String Explorer = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";
		public const String MachineWindowsUpdate = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
		/// <summary>
		/// MachineAU sits inside MachineWindowsUpdate, so deleting that tree in Clean also removes
		/// AU.
		/// </summary>
		public const String MachineAU = MachineWindowsUpdate + @"\AU";

		public UpdateTests()
		{
			Clean();
		}

		public void Dispose()
		{
			Clean();
		}

		// Deletes every key that the tests seed.
		internal static void Clean()
		{
			// The false argument makes each delete do nothing when the key is already absent, so
			// Clean also works on a registry that was never seeded.
			Registry.CurrentUser.DeleteSubKeyTree(GroupPolicyObjects, false);
			Registry.CurrentUser.DeleteSubKeyTree(UserWindowsUpdate, false);
			Registry.CurrentUser.DeleteSubKeyTree(Explorer, false);
			Registry.LocalMachine.DeleteSubKeyTree(MachineWindowsUpdate, false);
		}

		/// <summary>
		/// Creates the key and any missing parents, then sets each name to the integer 1. With no
		/// names it only creates the key, as SeedPolicies does for GroupPolicyObjects.
		/// </summary>
		internal static void Seed(RegistryKey root, String key, params String[] names)
		{
			using (RegistryKey k = root.CreateSubKey(key))
			{
				foreach (String name in names)
					k.SetValue(name, 1);
			}
		}

		internal static Boolean Exists(RegistryKey root, String key)
		{
			using (RegistryKey k = root.OpenSubKey(key))
			{
				// OpenSubKey returns null for a missing key, and the using block accepts null.
				return k != null;
			}
		}

		static void SeedPolicies()
		{
			Seed(Registry.CurrentUser, GroupPolicyObjects);
			Seed(Registry.CurrentUser, UserWindowsUpdate, "DisableWindowsUpdateAccess");
			Seed(Registry.LocalMachine, MachineAU, "NoAutoUpdate", "NoAutoRebootWithLoggedOnUsers");
			Seed(Registry.CurrentUser, Explorer, "NoWindowsUpdate");
		}

		static void AssertPoliciesCleared()
		{
			Assert.False(Exists(Registry.CurrentUser, UserWindowsUpdate));
			// Both AU and its parent must be gone here, because no other value is seeded that
			// would keep AU, unlike the AUOptions case in GroupPolicyClassTests.
			Assert.False(Exists(Registry.LocalMachine, MachineAU));
			Assert.False(Exists(Registry.LocalMachine, MachineWindowsUpdate));
			// The Explorer key itself must remain, since k would be null if it were deleted; only
			// its NoWindowsUpdate value must be gone.
			using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Explorer))
			{
				Assert.Null(k.GetValue("NoWindowsUpdate"));
			}
		}

		internal static String NewFolder()
		{
			// A random name gives each call its own empty folder, which
			// NologClearsPoliciesWithoutLog relies on.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		// Starts AutoUpdate.exe in a new working folder and returns that folder.
		static String Start(String argument)
		{
			String folder = NewFolder();
			// The assembly path is quoted so that spaces survive, but the argument is appended as
			// given, so callers quote folder paths themselves.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(GroupPolicyClass).Assembly.Location + "\" " + argument);
			info.UseShellExecute = false;
			// With no argument, the log is expected in this working folder.
			info.WorkingDirectory = folder;
			// MONO_IOMAP=all lets mono resolve Windows-style paths, such as backslash separators
			// and differing letter case.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				// A nonzero exit code fails the test before any registry checks run.
				Assert.Equal(0, process.ExitCode);
			}
			return folder;
		}

		static void AssertLogged(String folder)
		{
			String log = File.ReadAllText(Path.Combine(folder, "autoUpdate.log"));
			Assert.Contains("Auto Update Enabled", log);
			Assert.Contains("Links and access to windows update enabled", log);
		}

		[Fact]
		public void GroupPolicyObjectsEntriesAreCleared()
		{
			String user = GroupPolicyObjects + @"\{31B2F340-016D-11D2-945F-00C04FB984F9}User";
			String machine = GroupPolicyObjects + @"\{31B2F340-016D-11D2-945F-00C04FB984F9}Machine\Software\Policies\Microsoft\Windows";
			Seed(Registry.CurrentUser, user + @"\" + UserWindowsUpdate, "DisableWindowsUpdateAccess");
			// The values with the "**del." prefix are seeded as plain values; the test only checks
			// that the whole machine subtree is removed.
			Seed(Registry.CurrentUser, machine + @"\WindowsUpdate\AU", "NoAutoUpdate", "**del.AUOptions");
			Seed(Registry.CurrentUser, machine + @"\WindowsUpdate", "**del.WUServer");
			Start("/nolog");
			Assert.False(Exists(Registry.CurrentUser, user + @"\" + UserWindowsUpdate));
			// Checking the Windows key shows that the whole subtree below it, WindowsUpdate and AU
			// included, was deleted.
			Assert.False(Exists(Registry.CurrentUser, machine));
		}

		[Fact]
		public void NoArgumentClearsPoliciesAndLogsToWorkingFolder()
		{
			SeedPolicies();
			String folder = Start("");
			AssertPoliciesCleared();
			AssertLogged(folder);
		}

		[Fact]
		public void FolderArgumentLogsIntoThatFolder()
		{
			SeedPolicies();
			String logFolder = NewFolder();
			// The folder is quoted here because Start appends its argument unquoted.
			String folder = Start("\"" + logFolder + "\"");
			AssertPoliciesCleared();
			AssertLogged(logFolder);
			// The log must go only to the given folder and not to the working folder.
			Assert.False(File.Exists(Path.Combine(folder, "autoUpdate.log")));
		}

		[Fact]
		public void NologClearsPoliciesWithoutLog()
		{
			SeedPolicies();
			String folder = Start("/nolog");
			AssertPoliciesCleared();
			// GetFiles lists only files, so an empty result means no log was written in the
			// working folder.
			Assert.Empty(Directory.GetFiles(folder));
		}
	}
}
