/*
 * Runs the automatic-update and Windows Update access actions in turn, logging each result unless
 * told not to.
 */
using System;

namespace AutoUpdate
{
	/// <summary>
	/// Entry point: re-enables automatic updates and logs the results.
	/// </summary>
	class Update
	{
		static Log logFile;

		[STAThread]
		private static void Main(String[] args)
		{
			// With no arguments, the log goes to the working directory; an argument starting with
			// "/nolog" skips logging; any other first argument is taken as the log folder.
			if (args.Length == 0)
			{

				logFile = new Log();
				String result;
				GroupPolicyClass policyTool= new GroupPolicyClass();

				result = policyTool.ModifyGroupPolicy("Enable Automatic Updates");

				logFile.LogMes(result);

				result = policyTool.ModifyGroupPolicy("Remove links and access to windows update");

				logFile.LogMes(result);
			}
			else if (args[0].StartsWith("/nolog"))
			{
				// Both results are discarded here, so failures leave no record.
				GroupPolicyClass policyTool= new GroupPolicyClass();

				policyTool.ModifyGroupPolicy("Enable Automatic Updates");

				policyTool.ModifyGroupPolicy("Remove links and access to windows update");
			}
			else
			{
				logFile = new Log(args[0]);
				String result;
				GroupPolicyClass policyTool= new GroupPolicyClass();

				result = policyTool.ModifyGroupPolicy("Enable Automatic Updates");

				logFile.LogMes(result);

				result = policyTool.ModifyGroupPolicy("Remove links and access to windows update");

				logFile.LogMes(result);
			}

		}

	}
}
