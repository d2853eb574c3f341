namespace EPNetUpdater.Config
{
    public static class Constants
    {
        /// <summary>
        /// The product whose updates are fetched; its name goes into the download filter.
        /// </summary>
        public enum Product
        {
            SBA
        }

        /// <summary>
        /// Event id of the telemetry sent after a run with -t.
        /// </summary>
        public enum TelemetryInformation
        {
            UpdaterExecution = 104500
        }
    }
}
