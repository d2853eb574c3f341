/*
 * Runs a child process with redirected stdout and stderr, collecting each line through event
 * handlers into two StringBuilders. ExecuteProcess builds an instance, calls run and returns the
 * exit code with both captured streams. In synchronous mode run waits up to Timeout; in async mode
 * it only starts the process, so ExitCode stays -1 and both streams come back empty.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace ZENLAVO.Utils
{
    internal class ProcessExecutor
    {
        public const int DEFAULT_PROCESSING_TIMEOUT = 600 * 1000; // in milliseconds
        public const int WAIT_TIMEOUT = 258; // a value determined by the operating system
        public bool TimedOut = false; // set when the process did not exit within the timeout

        private StringBuilder OutputBuilder;
        private StringBuilder ErrorBuilder;
        private ProcessStartInfo ProcessInfo;
        private int Timeout;
        private bool _runAsync;

        public static int ExecuteProcess(
            string filename,
            string args,
            string workingDirectory,
            int timeout,
            out string stdout,
            out string stderr,
            bool runAsync = false,
            string runAsUser = null)
        {
            ProcessExecutor exec = new ProcessExecutor(filename, args, workingDirectory, timeout, runAsync, runAsUser);
            exec.run();
            stdout = exec.stdout;
            stderr = exec.stderr;
            return exec.ExitCode;
        }

        public string stdout
        {
            get
            {
                return OutputBuilder.ToString();
            }
        }

        public string stderr
        {
            get
            {
                return ErrorBuilder.ToString();
            }
        }

        /// <summary>
        /// Stays -1 when the process fails to start, runs async or throws; 258 means the wait timed
        /// out.
        /// </summary>
        public int ExitCode = -1;

        public ProcessExecutor(
            string filename,
            string args,
            string workingDirectory,
            int timeout = DEFAULT_PROCESSING_TIMEOUT,
            bool runAsync = false,
            string runAsUser = null)
        {
            ProcessInfo = new ProcessStartInfo();
            ProcessInfo.FileName = filename;
            ProcessInfo.Arguments = args;
            ProcessInfo.WorkingDirectory = workingDirectory;
            // UseShellExecute false is required for stream redirection and for UserName to take
            // effect.
            ProcessInfo.UseShellExecute = false;
            ProcessInfo.RedirectStandardOutput = true;
            ProcessInfo.RedirectStandardError = true;
            ProcessInfo.CreateNoWindow = true;
            if (runAsUser != null)
            {
                ProcessInfo.UserName = runAsUser;
            }

            Timeout = timeout;
            _runAsync = runAsync;
        }

        /// <summary>
        /// Resets ExitCode and both builders on each call, so output from an earlier run is not
        /// mixed in.
        /// </summary>
        public void run()
        {
            ExitCode = -1;
            OutputBuilder = new StringBuilder();
            ErrorBuilder = new StringBuilder();

            using (Process process = new Process())
            {
                process.StartInfo = ProcessInfo;

                try
                {
                    process.OutputDataReceived += OutDataReceivedEventHandler;
                    process.ErrorDataReceived += ErrDataReceivedEventHandler;


                    process.Start();

                    if (!_runAsync)
                    {
                        // The readers may only begin after Start; without them the handlers never
                        // fire.
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();

                        // A Timeout of 0 returns at once, so a synchronous run with 0 counts as
                        // timed out unless the process has already exited. On timeout the process
                        // is not killed; disposing the Process object leaves it running.
                        if (process.WaitForExit(Timeout)) 
                        {
                            // The untimed wait lets the async output and error readers finish.
                            process.WaitForExit();
                            ExitCode = process.ExitCode;
                        }
                        else
                        {
                            ExitCode = ProcessExecutor.WAIT_TIMEOUT; // a value determined by the operating system
                            TimedOut = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Start failures and other exceptions end up in stderr as message plus stack
                    // trace, with ExitCode left at -1.
                    ErrorBuilder.Append(ex.Message);
                    ErrorBuilder.Append(ex.StackTrace.ToString());
                }
                finally
                {
                    // Handlers are detached before the Process is disposed, so it no longer
                    // references this instance's methods.
                    process.OutputDataReceived -= OutDataReceivedEventHandler;
                    process.ErrorDataReceived -= ErrDataReceivedEventHandler;
                }
            }

            return;
        }

        private void OutDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream and is skipped.
            if (null != e.Data)
            {
                OutputBuilder.AppendLine(e.Data);
            }
        }

        private void ErrDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            if (null != e.Data)
            {
                ErrorBuilder.AppendLine(e.Data);
            }
        }
    }
}
