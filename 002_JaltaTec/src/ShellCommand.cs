using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO.Compression;
using System.Security;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Permissions;

/// <summary>
/// A utility class that runs a console application and captures
/// its output.
/// </summary>
internal class ShellCommand
{
	// non-exposed session variables
	private int timeoutSeconds = 0;

	// exposed session variables
	private string arguments = "";
	private string fileName = "";
	/// <summary>
	/// An empty list means ResolvedFileName falls back to the bare file name and the OS path
	/// search.
	/// </summary>
	private List<string> searchPaths = new List<string>();
	private string output = "";
	private string errorOutput = "";

	// ==============
	// constructors
	/// <summary>
	/// Initialize a new instance of the class.
	/// </summary>
	internal ShellCommand()	// do not initialize any variables that are already initialized - per style
	{
	}
	// ==============

	// ==========================
	// DESIGN TIME CONFIGURATION
	// ==========================
	/// <summary>
	/// Gets or sets the arguments passed to the console application.
	/// </summary>
	internal string Arguments
	{
		get { return arguments; }
		set { arguments = value; }
	}

	/// <summary>
	/// Gets or sets the file to open with Process.Start.
	/// </summary>
	internal string FileName
	{
		get { return fileName; }
		set { fileName = value; }
	}

	/// <summary>
	/// Gets or sets the locations searched for the application.
	/// </summary>
	internal List<string> SearchPaths
	{
		get { return searchPaths; }
		set { searchPaths = value; }
	}

	/// <summary>
	/// Gets the full path of the application found in the search
	/// locations, or the file name itself if none contains it.
	/// </summary>
	internal string ResolvedFileName
	{
		get
		{
			// The first location that contains the file wins, so list order sets the priority.
			foreach (string strSL in SearchPaths)
			{
				if (File.Exists(Path.Combine(strSL, fileName)))
				{
					return Path.Combine(strSL, fileName);
				}
			}

			return fileName;
		}
	}
	// ==========================

	// ==========================
	// PUBLISHED EVENT PROPERTIES
	// ==========================
	/// <summary>
	/// Standard output from the last run.
	/// </summary>
	internal string Output
	{
		get { return output; }
	}

	/// <summary>
	/// Standard error from the last run.
	/// </summary>
	internal string ErrorOutput
	{
		get { return errorOutput; }
	}

	/// <summary>
	/// Maximum time in seconds to wait for the process to exit.
	/// If zero, the call waits indefinitely.
	/// </summary>
	internal int TimeoutSeconds
	{
		get { return timeoutSeconds; }
		set { timeoutSeconds = value; }
	}
	// ==========================

	/// <summary>
	/// Runs the application and reads its standard output.
	/// </summary>
	[SecurityPermission(SecurityAction.LinkDemand)]
	internal void RunCapturingOutput()
	{
		ProcessStartInfo psiShell =
		   new ProcessStartInfo(ResolvedFileName, arguments);

		psiShell.UseShellExecute = false;
		psiShell.RedirectStandardError = true;
		psiShell.RedirectStandardOutput = true;
		psiShell.WindowStyle = ProcessWindowStyle.Hidden;
		psiShell.CreateNoWindow = true;

		// Standard output and standard error are both read while the child runs, so neither
		// pipe can fill and block it.
		using (Process pChk = Process.Start(psiShell))
		using (StreamReader srErr = pChk.StandardOutput)
		{
			Task<string> tOut = srErr.ReadToEndAsync();
			Task<string> tErr = pChk.StandardError.ReadToEndAsync();
			bool blnExited = true;

			// With a timeout the wait may end while the process still runs; the output is then
			// left empty rather than blocking.
			if (timeoutSeconds > 0)
			{
				// stop waiting if the processing time exceeds the max
				blnExited = pChk.WaitForExit(timeoutSeconds * 1000);
			}
			else
			{
				// wait indefinitely
				pChk.WaitForExit();
			}

			// The streams were drained during the wait, so their results are complete once the
			// child has exited.
			output = blnExited ? tOut.Result : "";
			errorOutput = blnExited ? tErr.Result : "";
			return;
		}
	}

	/// <summary>
	/// Runs the application and collects standard output and
	/// standard error through events.
	/// </summary>
	[SecurityPermission(SecurityAction.LinkDemand)]
	internal void RunWithEvents()
	{
		using (Process pProcess = new Process())
		{
			pProcess.StartInfo.FileName = ResolvedFileName;
			pProcess.StartInfo.Arguments = arguments;
			pProcess.StartInfo.UseShellExecute = false;
			pProcess.StartInfo.RedirectStandardOutput = true;
			pProcess.StartInfo.RedirectStandardError = true;
			pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			pProcess.StartInfo.CreateNoWindow = true;

			// write this for both streams to ensure that we get both if any
			StringBuilder sbOutput = new StringBuilder();
			StringBuilder sbError = new StringBuilder();

			using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
			using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
			{
				// A null Data marks end of stream; the handle lets the caller wait until all
				// buffered lines have arrived.
				pProcess.OutputDataReceived += (sender, e) =>
				{
					if (e.Data == null)
					{
						outputWaitHandle.Set();
					}
					else
					{
						sbOutput.AppendLine(e.Data);
					}
				};

				pProcess.ErrorDataReceived += (sender, e) =>
				{
					if (e.Data == null)
					{
						errorWaitHandle.Set();
					}
					else
					{
						sbError.AppendLine(e.Data);
					}
				};

				pProcess.Start();

				pProcess.BeginOutputReadLine();
				pProcess.BeginErrorReadLine();

				// WaitForExit has no timeout here, so TimeoutSeconds is ignored by this method.
				pProcess.WaitForExit();

				// let all the buffered output arrive before committing
				// to class variables
				if (outputWaitHandle.WaitOne() && errorWaitHandle.WaitOne())
				{
					errorOutput = sbError.ToString();
					output = sbOutput.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Any other CommandKind yields an empty list, so the bare file name is used.
	/// </summary>
	static internal List<string> GetSearchPaths(CommandKind oLocation)
	{
		List<string> strSearchLocations = new List<string>();

		switch (oLocation)
		{
			case CommandKind.CurrentAssemblyLocation: // current assembly location
				// Location is the assembly file path, so its directory is used.
				strSearchLocations.Add(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
				break;

			case CommandKind.CurrentWorkingDirectory: // execution directory
				strSearchLocations.Add(Strings.GetString(53539));
				strSearchLocations.Add(Strings.GetString(53581));
				break;
		}

		return strSearchLocations;
	}
}
