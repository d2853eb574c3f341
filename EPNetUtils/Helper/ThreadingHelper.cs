using System.Globalization;
using System.Threading;

namespace EPNetUtils.Helper
{
    public static class ThreadingHelper
    {
        public static Thread StartInvariantCultureThread(ThreadStart start, ThreadPriority priority, bool isBackground)
        {
            var thread = new Thread(start)
            {
                Priority = priority,
                IsBackground = isBackground,
                CurrentCulture = CultureInfo.InvariantCulture,
                CurrentUICulture = CultureInfo.InvariantCulture
            };
            thread.Start();
            return thread;
        }
    }
}
