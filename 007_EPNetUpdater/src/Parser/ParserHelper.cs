using System;
using CommandLine;
using EPNetUpdater.Helper;

namespace EPNetUpdater.Parser
{
    public class ParserHelper
    {
        internal static bool ParseCmdArgs(string[] args, out Parser.EngineSettings options)
        {
            options = new Parser.EngineSettings();
            var parser = new CommandLine.Parser();
            bool res = parser.ParseArguments(args, options);

            if (String.IsNullOrEmpty(options.ProductVersion))
            {
                options.ProductVersion = RegistryHelper.GetDefaultProductVersion();
            }

            return res;
        }
    }
}
