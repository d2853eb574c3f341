namespace ZACSCommon
{
    /// <summary>
    /// Runs a program and waits for it (ZENLAVO.Utils.ProcessExecutor does the work).
    /// </summary>
    public static class ProcessExecutor
    {
        public static int ExecuteProcess(string filename, string args, string workingDirectory, int timeout, out string stdout, out string stderr)
        {
            return ZENLAVO.Utils.ProcessExecutor.ExecuteProcess(filename, args, workingDirectory, timeout, out stdout, out stderr);
        }
    }
}
