/*
 * Writes one message through Log into a fresh temp folder, then reads the file back through
 * DumpLog and checks the text it echoes to the console.
 */
using System;
using System.IO;
using Xunit;

namespace AutoUpdate.Tests
{
	public class LogTests
	{
		[Fact]
		public void DumpLogWritesBackWhatLogMesWrote()
		{
			String folder = UpdateTests.NewFolder();
			Log log = new Log(folder);
			log.LogMes("Auto Update Enabled");
			log.closeFile();
			StringWriter console = new StringWriter();
			TextWriter standardOut = Console.Out;
			Console.SetOut(console);
			try
			{
				log.DumpLog(File.OpenText(folder + "\\autoUpdate.log"));
			}
			finally
			{
				// The real console is restored in finally, so later tests keep it even if DumpLog
				// throws.
				Console.SetOut(standardOut);
			}
			Assert.Contains("  :Auto Update Enabled" + Environment.NewLine + "-------------------------------", console.ToString());
		}
	}
}
