/*
 * Runs an external program, found by name in a list of search directories, and captures its
 * standard output and error as strings. A caller sets FileName and optionally Arguments,
 * SearchPaths and TimeoutSeconds, calls one of the two run methods, then reads StandardOutput and
 * StandardError. RunAndReadStdout reads both streams as tasks and applies the timeout.
 * RunCapturingBothStreams collects line events and waits without limit for the process to end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Security.Permissions;
using System.Text;
using System.IO;
using System.Threading;

internal class ShellCommand
{
    /// <summary>
    /// Zero or a negative value makes RunAndReadStdout wait for exit with no time limit.
    /// </summary>
    private int protectedTimeoutSeconds = 0;
    private string protectedFileName = "";
    private string protectedExecutable = "";
    private List<string> protectedPaths = new List<string>();
    private string protectedStdOutput = "";
    private string protectedStdError = "";
    

    #region "Constructors"
    
    internal ShellCommand()
    {
    }
    #endregion

    #region "Public Properties"

    /// <summary>
    /// Command line parameters to use when starting the executable.
    /// </summary>
    internal string Arguments
    {
        get
        {
            // Arguments is stored in protectedFileName, which both run methods pass as the
            // argument string; the executable name is kept in protectedExecutable.
            return this.protectedFileName;
        }
        set
        {
            this.protectedFileName = value;
        }
    }
    internal string FileName
    {
        get
        {
            return this.protectedExecutable;
        }
        set
        {
            this.protectedExecutable = value;
        }
    }

    /// <summary>
    /// paths to search for executables
    /// </summary>
    internal List<string> SearchPaths
    {
        get
        {
            return this.protectedPaths;
        }
        set
        {
            this.protectedPaths = value;
        }
    }

    /// <summary>
    /// Filename as fully qualified path
    /// </summary>
    internal string ExecutablePath
    {
        get
        {
            // The first directory that contains FileName wins, so the order of SearchPaths sets
            // priority; if none matches, the bare FileName is returned for Process to resolve.
            foreach (string p in SearchPaths)
            {
                if (File.Exists(Path.Combine(p, FileName)))
                    return Path.Combine(p, FileName);
            }
            return FileName;
        }
    }

    /// <summary>
    /// Output from execution.
    /// </summary>
    internal string StandardOutput
    {
        get
        {
            return protectedStdOutput;
        }
    }

    internal string StandardError
    {
        get
        {
            return protectedStdError;
        }
    }

    /// <summary>
    /// Number of seconds to wait for executable to complete.
    /// </summary>
    /// <remarks>
    /// If timeout is zero, then the execute machinery will wait until the
    /// executable completes indefinitely.
    /// </remarks>
    internal int TimeoutSeconds
    {
        get
        {
            return protectedTimeoutSeconds;
        }
        set
        {
            protectedTimeoutSeconds = value;
        }
    }
    #endregion

    #region  "Public Methods"

    [SecurityPermission(SecurityAction.LinkDemand)]
    internal void RunAndReadStdout()
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(this.ExecutablePath, protectedFileName);
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardError = true;
        startInfo.RedirectStandardOutput = true;
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        startInfo.CreateNoWindow = true;
        using (Process p = Process.Start(startInfo))
        using (StreamReader output = p.StandardOutput)
        {
            // Both reads start before the wait so that a child filling one pipe is not blocked
            // while the other is waited on.
            Task<string> outputTask = output.ReadToEndAsync();
            Task<string> errorTask = p.StandardError.ReadToEndAsync();

            if (protectedTimeoutSeconds > 0)
            {
                // TimeoutSeconds = 5, for example, waits up to 5000 ms. On timeout the process is
                // killed, ignoring errors if it has already exited or cannot be killed. It is then
                // waited for without a limit so the read tasks can finish.
                if (!p.WaitForExit(protectedTimeoutSeconds * 1000))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (Win32Exception)
                    {
                    }
                    p.WaitForExit();
                }
            }
            else
            {
                p.WaitForExit();
            }

            // stdout and stderr are read concurrently while the process runs.
            protectedStdOutput = outputTask.Result;
            protectedStdError = errorTask.Result;

        }
    }

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand)]
    internal void RunCapturingBothStreams()
    {
        // No timeout applies in this method, unlike RunAndReadStdout; TimeoutSeconds is not read.
        using (Process process = new Process())
        {
            process.StartInfo.FileName = ExecutablePath;
            process.StartInfo.Arguments = this.protectedFileName;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            StringBuilder outputBuilder = new StringBuilder();
            StringBuilder errorBuilder = new StringBuilder();

            using (AutoResetEvent outputCompletedFlag = new AutoResetEvent(false))
            using (AutoResetEvent errorCompletedFlag = new AutoResetEvent(false))
            {
                // A null Data marks the end of a stream, so each handler sets its event once all
                // lines have arrived. Each non-null line is appended with AppendLine, so every
                // captured line ends with Environment.NewLine.
                process.OutputDataReceived += new DataReceivedEventHandler
                    (
                        delegate(object sender, DataReceivedEventArgs e)
                        {
                            if (e.Data == null)
                            {
                                outputCompletedFlag.Set();
                            }
                            else
                            {
                                outputBuilder.AppendLine(e.Data);
                            }
                        }
                    );
                process.ErrorDataReceived += new DataReceivedEventHandler
                    (
                        delegate(object sender, DataReceivedEventArgs e)
                        {
                            if (e.Data == null)
                            {
                                errorCompletedFlag.Set();
                            }
                            else
                            {
                                errorBuilder.AppendLine(e.Data);
                            }
                        }
                    );

                // Start the process then begin reading stdout and stderr.
                process.Start();
                // BeginOutputReadLine and BeginErrorReadLine can only be called after Start, and
                // the handlers are attached before it so no line is missed.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                    
                // Wait for the process to exit.
                process.WaitForExit();

                // Wait for the completion of stdout and stderr.
                if (outputCompletedFlag.WaitOne() && errorCompletedFlag.WaitOne())
                {
                    // WaitOne without a timeout blocks until the event is set and then returns
                    // true, so both strings are assigned once both streams have closed.
                    protectedStdError = errorBuilder.ToString();
                    protectedStdOutput = outputBuilder.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Unknown yields the directory of the entry assembly. Any other kind yields an empty list.
    /// </summary>
    internal static List<string> BuildSearchPaths(SearchPathKind platform)
    {
        // Unix adds two looked-up directories in the order ExecutablePath searches them. Kinds
        // other than Unknown and Unix return an empty list, leaving ExecutablePath to return
        // FileName as given.
        List<string> LIST = new List<string>();
        switch (platform)
        {
            case SearchPathKind.Unknown:
                LIST.Add(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
                break;
            case SearchPathKind.Unix:
                LIST.Add(ResourceStrings2.Lookup(90259));
                LIST.Add(ResourceStrings2.Lookup(90211));
                break;
        }
        return LIST;
    }
#endregion
}
