/*
 * Turns the raw argument array into an EngineSettings and reports whether parsing succeeded. When
 * parsing fails, the caller still gets a default-constructed settings object. In both cases an
 * empty product version is filled from the registry.
 */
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
            var parsed = parser.ParseArguments<Parser.EngineSettings>(args) as Parsed<Parser.EngineSettings>;
            bool res = parsed != null;
            if (res)
                options = parsed.Value;

            if (String.IsNullOrEmpty(options.ProductVersion))
            {
                options.ProductVersion = RegistryHelper.GetDefaultProductVersion();
            }

            return res;
        }
    }
}
