/*
 * Defines the command-line options the updater accepts and builds its help text. The command-line
 * library fills an EngineSettings from the arguments through the Option attributes. The boolean
 * switches stay false unless they are given. ProductVersion starts empty so that ParserHelper can
 * replace it with the registry default. GetUsage assembles the heading, the usage examples and the
 * option list, and ToString renders every setting on one line for logging.
 */
using CommandLine;
using CommandLine.Text;
using EPNetUpdater.Config;
using EPNetUpdater.Engine;
using EPNetUpdater.Helper;
using EPNetUtils.Helper;
using System.Management;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Parser
{
    public sealed class EngineSettings
    {
        //By default is FALSE
        [Option('t', "telemetry", Required = false, HelpText = "Send telemetry.")]
        public bool SendTelemetry { get; set; }

        // Key is optional
        [Option('k', Required = false, MetaValue = "STRING", HelpText = "Contoso certificate Key.")]
        public string CertificateKey { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null; ParserHelper.ParseCmdArgs treats empty and
        /// null alike as unset and substitutes the default product version.
        /// </summary>
        [Option('v', "product version", Required = false, HelpText = "Specific version to run.", MetaValue = "STRING",
            Default = "")]
        public string ProductVersion { get; set; }

        //By default is FALSE
        [Option('r', "reset", Required = false, HelpText = "Run reset factory.")]
        public bool Reset { get; set; }

		[Option('o', "replaceUpdaterOutputCode", Required = false, MetaValue = "STRING")]
		public string replaceUpdaterOutputCode { get; set; }

        public string GetUsage()
        {
            var help = new HelpText
            {
                Copyright = new CopyrightInfo("Contoso", 2016),
            };

            help.AddPreOptionsLine(Program.headingInfo);

            help.AddPreOptionsLine("Usage:");
            help.AddPreOptionsLine(
                "EPNetUpdater.exe -k [CertificateKey]                            - Run EPNetUpdater with the specified certificate key, default product version and don't send telemetry");
            help.AddPreOptionsLine(
                "EPNetUpdater.exe -k [CertificateKey] -t                         - Run EPNetUpdater with the specified certificate key, default product version and send telemetry");
            help.AddPreOptionsLine(
                "EPNetUpdater.exe -k [CertificateKey] -t -v [ProductVersion]     - Run EPNetUpdater with the specified certificate key and specified product version and send telemetry");
            help.AddPreOptionsLine(
                "EPNetUpdater.exe -r                                             - Run EPNetUpdater reset factory (rollback all updates executed by EPNetUpdater)");
            help.AddPreOptionsLine("EPNetUpdater.exe ?                                              - EPNetUpdater help");
            // Parsing an empty argument array yields a result from which AddOptions lists the
            // declared options; the parsed values themselves are not used.
            help.AddOptions(new CommandLine.Parser().ParseArguments<EngineSettings>(new string[0]));
            // The HelpText is returned as a string through its implicit string conversion.
            return help;
        }

        public override string ToString()
        {
            return
                string.Format(
                    "SendTelemetry={0}, CertificateKey={1}, ProductVersion={2}, Reset={3}, replaceUpdaterOutputCode={4} ",
                    SendTelemetry, CertificateKey, ProductVersion, Reset, replaceUpdaterOutputCode);
        }
    }
}
