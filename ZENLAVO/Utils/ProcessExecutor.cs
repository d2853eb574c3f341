/*
 * Runs an external program without a window and collects its standard output and error line by
 * line through asynchronous read events. It records either the exit code or a timeout.
 * ExecuteProcess creates an instance, calls run, and copies the captured text and exit code out.
 * run must be called before stdout or stderr are read, because the builders are created there.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace ZENLAVO.Utils
{
    class ProcessExecutor
    {
        public const int DEFAULT_PROCESSING_TIMEOUT = 600000;
        /// <summary>
        /// Stored in ExitCode when the wait runs out. It is the same number as the Win32
        /// WAIT_TIMEOUT code.
        /// </summary>
        public const int WAIT_TIMEOUT = 258;
        public bool TimedOut = false;

        private StringBuilder OutputBuilder;
        private StringBuilder ErrorBuilder;
        private ProcessStartInfo ProcessInfo;
        private int Timeout;

        public static int ExecuteProcess(string filename, string args, string workingDirectory, int timeout, out string stdout, out string stderr)
        {
            ProcessExecutor pe = new ProcessExecutor(filename, args, workingDirectory, timeout);
            pe.run();
            stdout = pe.stdout;
            stderr = pe.stderr;
            return pe.ExitCode;
        }

        public string stdout
        {
            get { return OutputBuilder.ToString(); }
        }

        public string stderr
        {
            get { return ErrorBuilder.ToString(); }
        }

        /// <summary>
        /// Stays -1 when starting or waiting throws.
        /// </summary>
        public int ExitCode = -1;
        
        public ProcessExecutor(string filename, string args, string workingDirectory, int timeout = DEFAULT_PROCESSING_TIMEOUT ) {
            ProcessInfo = new ProcessStartInfo();
            ProcessInfo.FileName = filename;
            ProcessInfo.Arguments = args;
            ProcessInfo.WorkingDirectory = workingDirectory;
            // Redirecting the streams requires UseShellExecute to be false.
            ProcessInfo.UseShellExecute = false;
            ProcessInfo.RedirectStandardOutput = true;
            ProcessInfo.RedirectStandardError = true;
            ProcessInfo.CreateNoWindow = true;
            Timeout = timeout;
        }

        public void run()
        {
            ExitCode = -1;
            OutputBuilder = new StringBuilder();
            ErrorBuilder = new StringBuilder();
            
            using (Process proc = new Process())
            {
                proc.StartInfo = ProcessInfo;
                try
                {
                    proc.OutputDataReceived += new DataReceivedEventHandler(OutDataReceivedEventHandler);
                    proc.ErrorDataReceived += new DataReceivedEventHandler(ErrDataReceivedEventHandler);
                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    // The timed wait returns true once the process exits. The following untimed
                    // WaitForExit then waits for the asynchronous readers to deliver their last
                    // lines, so both builders are complete.
                    if (proc.WaitForExit(Timeout))
                    {
                        proc.WaitForExit();
                        this.ExitCode = proc.ExitCode;
                    }
                    else
                    {
                        // On timeout the child process is left running and the output captured so
                        // far is kept.
                        this.ExitCode = WAIT_TIMEOUT;
                        this.TimedOut = true;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions such as a missing executable end up in stderr instead of
                    // propagating, and ExitCode stays -1.
                    this.ErrorBuilder.Append(e.Message);
                    this.ErrorBuilder.Append(e.StackTrace.ToString());
                }
                finally
                {
                    proc.OutputDataReceived -= new DataReceivedEventHandler(OutDataReceivedEventHandler);
                    proc.ErrorDataReceived -= new DataReceivedEventHandler(ErrDataReceivedEventHandler);
                }
            }
        }

        private void OutDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream.
            if (e.Data != null)
            {
                this.OutputBuilder.AppendLine(e.Data);
            }
        }
        private void ErrDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                this.ErrorBuilder.AppendLine(e.Data);
            }
        }
    }
}
