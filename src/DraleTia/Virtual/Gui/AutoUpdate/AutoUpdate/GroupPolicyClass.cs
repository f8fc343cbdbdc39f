/*
 * Clears the registry settings that turn off Windows Update. It works on the per-policy copies
 * kept under the current user's Group Policy Objects key and on the live HKCU and HKLM policy
 * keys. ModifyGroupPolicy picks an action by its exact text name and runs a fixed sequence of
 * helper calls. Each helper returns "Done\n" on success or an error text, and only error texts are
 * gathered into the reply. Within each key, values are removed before the key itself, because the
 * empty-key checks in HKLMDeleteKey(key) and the subtree mode of HKCUSearchKey leave alone any key
 * that still holds values or subkeys.
 */
using System;
using Microsoft.Win32;

namespace AutoUpdate
{
	/// <summary>
	/// Removes the group policy registry settings that disable Windows Update.
	/// </summary>
	public class GroupPolicyClass
	{
		public GroupPolicyClass()
		{
		}

		/// <summary>
		/// Any name other than the two handled cases gets "Error\n"; matching is exact and
		/// case-sensitive.
		/// </summary>
		public String ModifyGroupPolicy(String key)
		{
			switch(key)
			{
				case "Enable Automatic Updates":
					String value = "";
					String result = "";

					//************  User  * AU *********************

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","User",@"\Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate","DisableWindowsUpdateAccess",false);

					// Only failures are kept: each result other than "Done\n" is appended with a
					// CRLF, so the caller gets one text listing every step that went wrong.
					if (result != "Done\n")
						value= value + result +"\r\n";

					// With subTree true and an empty value name, this removes each matching
					// per-policy WindowsUpdate key, but only if the value deletion above has left
					// it with no values and no subkeys.
					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","User",@"\Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate","",true);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUDeleteKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate","DisableWindowsUpdateAccess");

					if (result != "Done\n")
						value= value + result +"\r\n";

					// Runs after the value deletion above. DeleteSubKey removes a key along with
					// its values but throws if it has subkeys, and the false argument means an
					// absent key is not an error.
					result = HKCUDeleteKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate");
					if (result != "Done\n")
						value= value + result +"\r\n";

					//************  Machine  * AU *********************

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"**del.ScheduledInstallDay",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"**del.ScheduledInstallTime",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"**del.UseWUServer",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"NoAutoRebootWithLoggedOnUsers",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"NoAutoUpdate",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"**del.RescheduleWaitTime",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"**del.AUOptions",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					// AU is removed only after its values are gone, so the emptiness check can
					// pass. Then WindowsUpdate and Windows follow, child before parent, so each
					// parent can become empty in turn.
					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate\AU" ,"",true);

					if (result != "Done\n")
						value= value + result +"\r\n";

					//************  Machine  * *********************

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate" ,"**del.WUStatusServer",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate" ,"**del.WUServer",false);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows\WindowsUpdate" ,"",true);

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKCUSearchKey(@"Software\Microsoft\Windows\CurrentVersion\Group Policy Objects","Machine",@"\Software\Policies\Microsoft\Windows" ,"",true);

					if (result != "Done\n")
						value= value + result +"\r\n";

					//************  HKLM  * AU *********************

					result = HKLMDeleteKey(@"SOFTWARE\Policies\Microsoft\windows\WindowsUpdate\AU","NoAutoUpdate");

					if (result != "Done\n")
						value= value + result +"\r\n";

					result = HKLMDeleteKey(@"SOFTWARE\Policies\Microsoft\windows\WindowsUpdate\AU","NoAutoRebootWithLoggedOnUsers");

					if (result != "Done\n")
						value= value + result +"\r\n";

					// Deletes AU only when it now has no values and no subkeys, so any other
					// policy value left in it keeps the key.
					result = HKLMDeleteKey(@"SOFTWARE\Policies\Microsoft\windows\WindowsUpdate\AU");

					if (result != "Done\n")
						value= value + result +"\r\n";


					//************  HKLM  * *********************

					result = HKLMDeleteKey(@"SOFTWARE\Policies\Microsoft\windows\WindowsUpdate");

					if (result != "Done\n")
						value= value + result +"\r\n";

					// An empty string means every step above returned "Done\n".
					if (value == "")
						return "Auto Update Enabled\r\n";

					return value;

				case "Remove links and access to windows update":

					result = "";

					result = HKCUDeleteKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer","NoWindowsUpdate");

					// Checks the prefix instead of comparing to "Done\n". Any error text,
					// including a missing Explorer policies key, yields "Error".
					if (result.StartsWith("Done"))
						return "Links and access to windows update enabled";
					else
						return "Error";

				default :
					return "Error\n";

			}

		}


		//HKLM Cleanup Key methods 

		private String HKLMModifyKey(String key, String data_key, Object new_value)
		{
			RegistryKey myKey = Registry.LocalMachine;

			// OpenSubKey returns null when the key is absent, so the next call throws a
			// NullReferenceException. The message check in the catch turns that into a short "does
			// not exist" text instead of a full exception dump; the other helpers use the same
			// pattern.
			myKey = myKey.OpenSubKey(key,true);

			try
			{
				myKey.SetValue(data_key,new_value);

			}
			catch (System.Exception e)
			{
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key +"\\"+ data_key;

				return "\r\n"+ key +"\\"+ data_key +":\r\n"+ e.ToString() +"\r\n\r\n";
			}

			myKey.Close();
		
			return "Done\n";
		}

		private String HKLMDeleteKey(String key, String data_key)
		{
			RegistryKey myKey = Registry.LocalMachine;

			myKey = myKey.OpenSubKey(key,true);

			try
			{
				// The false argument makes a missing value silent, so only a missing key or an
				// exception, such as lacking write access, produces error text.
				myKey.DeleteValue(data_key,false);

			}
			catch (System.Exception e)
			{
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key +"\\"+ data_key;

				return "\r\n"+ key +"\\"+ data_key +":\r\n"+ e.ToString() +"\r\n\r\n";
			}

			myKey.Close();
		
			return "Done\n";
		}


		private String HKLMDeleteKey(String key)
		{
			RegistryKey myKey = Registry.LocalMachine;
	

			try
			{
				RegistryKey p;
				
				p= myKey.OpenSubKey(key,true);

				// If the key still has values or subkeys, nothing is changed and the method still
				// reports "Done\n".
				if ( p.ValueCount == 0 && p.SubKeyCount ==0)
					myKey.DeleteSubKey(key,false);
			
			}
			catch (System.Exception e)
			{
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key;

				return "\r\n"+ key +":\r\n"+ e.ToString() +"\r\n\r\n";
			}

			myKey.Close();
		
			return "Done\n";

		}


		//HKCU Cleanup keys methods

		private String HKCUModifyKey(String key, String data_key, Object new_value)
		{
			RegistryKey myKey = Registry.CurrentUser;

			myKey = myKey.OpenSubKey(key,true);

			try
			{
				myKey.SetValue(data_key,new_value);

			}
			catch (System.Exception e)
			{
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key +"\\"+ data_key;

				return "\r\n"+ key +"\\"+ data_key +":\r\n"+ e.ToString() +"\r\n\r\n";
			}

			myKey.Close();
		
			return "Done\n";
		}

		private String HKCUDeleteKey(String key, String data_key)
		{
			RegistryKey myKey = Registry.CurrentUser;

			myKey = myKey.OpenSubKey(key,true);

			try
			{
				myKey.DeleteValue(data_key,false);

			}
			catch (System.Exception e)
			{
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key +"\\"+ data_key;

				return "\r\n"+ key +"\\"+ data_key +":\r\n"+ e.ToString() +"\r\n\r\n";
			}

			myKey.Close();
		
			return "Done\n";
		}

		private String HKCUDeleteKey(String key)
		{
			RegistryKey myKey = Registry.CurrentUser;
	

			try
			{
				// No emptiness check here, unlike the HKLM version; a failure from DeleteSubKey
				// comes back as exception text.
				myKey.DeleteSubKey(key,false);
			}
			catch (System.Exception e)
			{
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key;

				return "\r\n"+ key +":\r\n"+ e.ToString() +"\r\n\r\n";
			}

			myKey.Close();
		
			return "Done\n";

		}

		/// <summary>
		/// Opens the key under HKCU and visits each direct child whose name contains userMachine.
		/// In that child's subKey path it either deletes the value regValue or, when subTree is
		/// true, deletes the key at the path if it is empty. Returns "Done\n" unless the starting
		/// key itself cannot be opened or listed.
		/// </summary>
		private String HKCUSearchKey(String key, String userMachine, String subKey, String regValue,Boolean subTree)
		{

			RegistryKey myKey = Registry.CurrentUser;
	
			String[] subKeyNames;

			try
			{
				myKey = myKey.OpenSubKey(key,true);

				subKeyNames = myKey.GetSubKeyNames();
		
				for (int i=0;i<subKeyNames.GetLength(0);i++)
				{
					String subKeyName = subKeyNames[i];

					// This is a case-insensitive substring match. With userMachine "Machine", a
					// child named "ABCMachine" matches and becomes
					// "ABCMachine\Software\Policies\...", with the leading backslash in subKey
					// supplying the separator.
					if  (subKeyName.ToLower().IndexOf(userMachine.ToLower()) != -1)
					{

						String subKeyMod = subKeyName + subKey;

						// Failures for one child, such as the path being absent there, are
						// swallowed so the loop goes on to the remaining children.
						try
						{

							if (subTree)
							{
								RegistryKey p;
									
								p= myKey.OpenSubKey(subKeyMod,true);

								if ( p.ValueCount == 0 && p.SubKeyCount ==0)
									myKey.DeleteSubKey(subKeyMod,false);
							}
							else
							{
								RegistryKey p = Registry.CurrentUser;
								// Opens the full path from the HKCU root instead of relative to
								// myKey; both reach the same key.
								p=p.OpenSubKey(key+@"\"+ subKeyMod,true);
								p.DeleteValue(regValue,false);
							}

						}
						catch(System.Exception )
						{
						}
					}
				}
			
			}
			catch (System.Exception e)
			{
				// Reached when the Group Policy Objects key itself is missing: myKey is then null
				// and GetSubKeyNames throws.
				if (e.ToString().IndexOf("Object reference not set to an instance of an object") != -1)
					return "Registry Key does not exist: "+ key +@"\"+ userMachine +@"\"+ subKey;


				return "\r\n"+ key+@"\"+userMachine+ @"\"+subKey +"\r\n"+ e.ToString() +"\n\n";
			}

			myKey.Close();
		
			return "Done\n";
		}
	}




}
