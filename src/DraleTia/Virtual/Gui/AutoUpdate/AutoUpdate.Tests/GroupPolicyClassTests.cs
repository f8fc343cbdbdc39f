/*
 * Calls GroupPolicyClass.ModifyGroupPolicy directly in the test process and checks the text it
 * returns and the machine registry. Each test clears the shared policy keys before and after it
 * runs through UpdateTests.Clean.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace AutoUpdate.Tests
{
	public class GroupPolicyClassTests : IDisposable
	{
		public GroupPolicyClassTests()
		{
			UpdateTests.Clean();
		}

		public void Dispose()
		{
			UpdateTests.Clean();
		}

		[Fact]
		public void UnknownNameGivesError()
		{
			Assert.Equal("Error\n", new GroupPolicyClass().ModifyGroupPolicy("Disable Automatic Updates"));
		}

		[Fact]
		public void MissingKeysAreReported()
		{
			GroupPolicyClass policyTool = new GroupPolicyClass();
			// With nothing seeded, this name is expected to return "Error" without the trailing
			// newline that the unknown name above returns.
			Assert.Equal("Error", policyTool.ModifyGroupPolicy("Remove links and access to windows update"));
			String result = policyTool.ModifyGroupPolicy("Enable Automatic Updates");
			Assert.StartsWith("Registry Key does not exist: ", result);
			Assert.DoesNotContain("Auto Update Enabled", result);
		}

		[Fact]
		public void MachineKeyHoldingOtherValuesIsKept()
		{
			UpdateTests.Seed(Registry.LocalMachine, UpdateTests.MachineAU, "NoAutoUpdate", "AUOptions");
			new GroupPolicyClass().ModifyGroupPolicy("Enable Automatic Updates");
			using (RegistryKey k = Registry.LocalMachine.OpenSubKey(UpdateTests.MachineAU))
			{
				// NoAutoUpdate is expected to be removed, but the AU key stays because AUOptions
				// still holds a value.
				Assert.Equal(new String[] { "AUOptions" }, k.GetValueNames());
			}
			Assert.True(UpdateTests.Exists(Registry.LocalMachine, UpdateTests.MachineWindowsUpdate));
		}
	}
}
