/*
 * Appends timestamped entries to autoUpdate.log, either in a given folder or in the working
 * directory. Each entry is flushed at once, and the writer stays open until closeFile is called.
 */
using System;
using System.IO;

namespace AutoUpdate
{
	/// <summary>
	/// Summary description for Log.
	/// </summary>
	public class Log
	{

		private StreamWriter writer;

		public Log(String logFilePath)
		{
			this.writer = File.AppendText(logFilePath+"\\autoUpdate.log");
		}

		public Log()
		{
			this.writer = File.AppendText("autoUpdate.log");
		}

		public void LogMes( String logMessage)
		{
			writer.Write("\r\nLog Entry : ");
			writer.WriteLine("{0} {1}", 
				DateTime.Now.ToLongTimeString(),
				DateTime.Now.ToLongDateString());

			writer.WriteLine("  :");
			writer.WriteLine("  :{0}", logMessage);
			writer.WriteLine("-------------------------------");

			// Update the underlying file.
			writer.Flush();
		}

		/// <summary>
		/// Echoes every line of the reader to the console, then closes the reader.
		/// </summary>
		public void DumpLog(StreamReader r)
		{
			String line;
			while ((line=r.ReadLine()) != null)
			{
				Console.WriteLine(line);

			}
			r.Close();
		}

		public void openFile()
		{
		}

		public void closeFile()
		{
			writer.Close();

		}
	}


}
