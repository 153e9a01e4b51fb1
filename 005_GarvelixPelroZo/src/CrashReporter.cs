/*
 * Writes exception reports as text blocks to a log file and later sends that file to the server.
 * The static LogException overloads append one Begin/End block per exception under a single shared
 * lock, so concurrent callers never interleave their blocks. The default overloads write only once
 * CrashFile has been set. An instance owns the upload side: a 30-second timer waits until the
 * device is online and signed in, the back-off time has passed and the file exists, then uploads
 * the file and deletes it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo
{
	class CrashReporter
	{
		/// <summary>
		/// Shared by the logging and upload paths; while it is null, LogException(Exception,
		/// string) drops reports, and the upload tick would pass null to File.Exists, which returns
		/// false.
		/// </summary>
		public static string CrashFile;

		/// <summary>
		/// The timer starts at once, but each tick returns early until the connection, sign-in and
		/// file conditions all hold.
		/// </summary>
		public CrashReporter(ConnectivityQueue connectivity)
		{
			this.connectivity = connectivity;
			this.checkTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
			this.checkTimer.Tick += this.OnCheckTimerTick;
			this.checkTimer.Start();
		}

		/// <summary>
		/// nextCheck starts at DateTime.MinValue, so the first tick that finds a file uploads it
		/// without waiting. A failure pushes the next try one minute out; a success pushes it five
		/// minutes out.
		/// </summary>
		private async void OnCheckTimerTick(object sender, EventArgs e)
		{
			if (this.connectivity.Offline || this.connectivity.Connectivity.Licensing.DeviceLogin == null)
				return;

			if (DateTime.UtcNow < this.nextCheck)
				return;

			if (!File.Exists(CrashFile))
				return;

			// Stopping the timer keeps another tick from starting a second upload of the same file
			// while this one is awaiting; every path below starts it again.
			this.checkTimer.Stop();

			try
			{
				await this.UploadAndDeleteCrashFile();
			}
			catch (Exception)
			{
				// We expect to be able to talk to the server at some point, so aggressively
				// retry with a 1-minute interval.

				this.nextCheck = DateTime.UtcNow.AddMinutes(1);
				this.checkTimer.Start();
				return;
			}

			// We were able to talk to the server successfully, so just back off to a 5-minute
			// wait between checks.

			this.nextCheck = DateTime.UtcNow.AddMinutes(5);
			this.checkTimer.Start();
		}

		/// <summary>
		/// The file is deleted only after ExecuteAsync completes, so an exception from the upload
		/// leaves the file in place for the next attempt.
		/// </summary>
		private async Task UploadAndDeleteCrashFile()
		{
			ServerQuery query = new ServerQuery(
				InternetConnectivity.GetUrlForApi("Usage/CrashReport"), null);
			query.UploadBytes = File.ReadAllBytes(CrashFile);
			await query.ExecuteAsync(this.connectivity.Connectivity, true);

			FileSystem.DeleteFile(CrashFile);
		}

		/// <summary>
		/// One lock for all LogException writes, whichever file they target, so blocks from
		/// different threads never mix.
		/// </summary>
		private static object sync = new object();

		private ConnectivityQueue connectivity;
		private IndependentTimer checkTimer;
		DateTime nextCheck;

		public static void LogException(Exception ex)
		{
			LogException(ex, null);
		}

		/// <summary>
		/// Writes "key: value" followed by CRLF, and writes a null value as "(null)".
		/// </summary>
		private static void WriteExceptionPair(
			StreamWriter writer, string key, string value)
		{
			writer.Write(key + ": ");
			writer.Write(value == null ? "(null)" : value);
			writer.Write("\r\n");
		}

		/// <summary>
		/// With a debugger attached the exception is thrown again so it surfaces there, and nothing
		/// is logged.
		/// </summary>
		public static void LogException(Exception e, string status)
		{
			if (Debugger.IsAttached)
			{
				throw e;
			}
			if (CrashFile == null)
			{
				return;
			}
			LogException(CrashFile, e, status);
		}

		public static void LogUserException(Exception e, string status)
		{
			// For the kind of exceptions we want to capture that are based on user interaction
			// or data, we put them directly in the user's documents folder, so that they can tell us.
			LogException(
				Path.Combine(StorageServices.Instance.DocumentsPath, "errors.log"), e, status);
		}

		/// <summary>
		/// Any failure to open or write the file is swallowed, so logging never throws back into
		/// the code that is already handling an error. Each block is a Begin line with the type
		/// name and UTC time, Product and Version lines, an optional Status line, the exception
		/// text, an End line and a blank line.
		/// </summary>
		public static void LogException(string crashFile, Exception e, string status)
		{
			lock (sync)
			{
				try
				{
					using (StreamWriter writer = new StreamWriter(crashFile,
						append: true, encoding: Encoding.UTF8))
					{
						writer.Write("Begin Exception " + e.GetType().Name + " at " +
							DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss",
								CultureInfo.InvariantCulture) + " Z\r\n");
						writer.Write("Product: " + ApplicationEnvironment.ProductName + "\r\n");
						writer.Write("Version: " + ApplicationEnvironment.ProductVersion.ToString() + "\r\n");
						if (status != null)
						{
							WriteExceptionPair(writer, "Status", status);
						}
						// Normalise line endings and remove blank lines
						string exceptionText = e.ToString().Trim();
						exceptionText = exceptionText.Replace("\r\n", "\n");
						// A single Replace is not enough: "\n\n\n" becomes "\n\n" after one pass,
						// because matches do not overlap, so the loop repeats until no blank line
						// is left.
						while (exceptionText.IndexOf("\n\n") != -1)
						{
							exceptionText = exceptionText.Replace("\n\n", "\n");
						}
						// Line endings go back to CRLF so the exception text matches the CRLF used
						// by the rest of the block.
						exceptionText = exceptionText.Replace("\n", "\r\n");
						writer.Write(exceptionText + "\r\n");
						writer.Write("End Exception\r\n");
						writer.Write("\r\n");
					}
				}
				catch (Exception)
				{
					// Ignore all errors; don't want to cause problems in crash reporting
				}
			}
		}
	}
}
