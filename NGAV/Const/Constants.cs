/*
 * Central table of fixed names, paths, limits and bit values that the NGAV code shares. It covers
 * log and working locations under ProgramData, registry subkey names, signature file names and
 * extensions, operator tokens, two parsing regexes, size limits, and the file and registry
 * operation bit masks. Each value is set once, when its type is first used. The paths built from
 * %ProgramData% are expanded at that point, on the machine and account running the code. Apart
 * from the static fields of the two mask structs, which can be written to, none of these values
 * change at run time.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace NGAV.Const
{
    public class  Constants
    {
        /// <summary>
        /// Relative path; PathProvider joins it to the common application data folder to form the
        /// endpoint logs directory.
        /// </summary>
        public static readonly string EndpointLogsDirectory = @"WeldeVel\Logs";
        public static readonly string EfrLogName = "EFRService.log";

        public static readonly string LogFileName = "NGAV.log";
        /// <summary>
        /// Expanded once, when Constants is first used; PathProvider uses it as the root of every
        /// working-folder path and creates it on demand.
        /// </summary>
        public static readonly string NGAVLogWorkingDirectory = Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Logs");
        public const string Log4netFile = "NGAV.Log4net.config";

        public const int DefaultTimeout = 5000;

        /// <summary>
        /// These paths use a fixed C: drive, unlike the %ProgramData%-expanded paths above, so they
        /// do not follow a relocated ProgramData folder.
        /// </summary>
        public const string DiffLogPath = @"C:\ProgramData\WeldeVel\Endpoint Security\ATP\DiffTool.txt";
        public const string TreeExecutionLogPath = @"C:\ProgramData\WeldeVel\Endpoint Security\ATP\ExecutionTree.txt";
        public const string RecordsLogPath = @"C:\ProgramData\WeldeVel\Endpoint Security\ATP\Records.txt";
        public const string AutomationLogsRegName = "Automation";
        public const string AutomationLogsRewriteRegName = "Rewrite";
        public const string AutomationLogsResearchRegName = "Rewrite";
        public const string AutomationLogsRegPath = @"WeldeVel\Endpoint Security\ATP";
        public const string DumpDir = @"C:\programData\WeldeVel\Endpoint Security\EFR\Dump";

        /// <summary>
        /// This is the base directory of the current application domain. It must stay declared
        /// above SignaturesZipDirectory, because static readonly initialisers run in textual order.
        /// If this value were still null there, Path.Combine would throw during type
        /// initialisation.
        /// </summary>
        public static readonly string CurrenDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string YaraShared = "YARA_";
        public static readonly string SBA = "SBA_";
        public static readonly string SignatureInfojson = "SignatureInfo.json";
        public static readonly string EngineName = "sba_exe_api";
        public static readonly double EngineVersion = 10;
        public static readonly string EPRegKey = @"WeldeVel\Endpoint Security";
        public static readonly string CPRegKey = "WeldeVel";
        public static readonly string NgavProgramData = Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Endpoint Security\NGAV");
        /// <summary>
        /// Relative path pieces; Path.Combine joins them with the platform separator, giving
        /// tree_matching\protections on Windows.
        /// </summary>
        public static readonly string TreeMatchingRuleDirecotry = Path.Combine("tree_matching", "protections");
        public static readonly string TreeMatchingIndicatorsDirecotry = @"indicators";
        public static readonly string YaraDirecotry = Path.Combine("yara", "protections");
        public static readonly string ForensicsEventDirecotry = Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\DBStore\Events");
        public static readonly string SignaturesZipDirectory = Path.Combine(CurrenDirectory, "Signatures.zip");
        public static readonly string OperatorEqual = "=";
        public static readonly string OperatorNotEqual = "!=";
        public static readonly string OperatorOr = "or";
        public static readonly string OperatorAnd = "and";
        public static readonly string OperatorRightBracket = ")";
        public static readonly string OperatorLeftBracket = "(";
        public static readonly string OperatorGreaterThen = "<"; //start with "<" there is a "<=" operator 
        public static readonly string ImageNotSigned = "image not signed";
        public static readonly string ImageNoArgs = "Image no args";
        public static readonly string CPsigner = "WeldeVel Software Technologies Ltd.";
        /// <summary>
        /// Wildcard pattern for directory searches, matching any file whose name ends in
        /// _info.json.
        /// </summary>
        public static readonly string MetadataPattren = "*_info.json";
        public static readonly string JsonExtention = ".json";
        public static readonly string YaraExtention = ".yar";
        public static readonly string ClassifierConfig = "ClassifierConfig.xml";
        public static readonly string NgavPolicy = "NgavPolicy.xml";
        public static readonly string SignaturesSE = "SignaturesSE.xml";


        /// <summary>
        /// Captures the text between a "(/" and the following "/)". Because the leading .* is
        /// greedy, the last such pair wins, so "a(/b/)c(/d/)e" yields "d".
        /// </summary>
        public static readonly Regex ExtractSignature = new Regex(@".*\(\/(.+)\/\).*");
        /// <summary>
        /// Group 1 is the rule name and group 2 is the condition text up to the last closing brace.
        /// Without RegexOptions.Singleline the dot does not match newlines, so a rule must sit on
        /// one line. For "rule foo {strings: condition: a and b}" the groups are "foo " (with its
        /// trailing space) and "a and b".
        /// </summary>
        public static readonly Regex RegexRule = new Regex(@"rule[ ]+(.+?){.*condition:[ ]+(.+)\}");

        public static readonly string CamouflageIndicator = "camouflage";
        public static readonly string HashCopyIndicator = "hashcopy";
        public static readonly long TreeProcessCountLimit = 5000;
        public static readonly long HashDictionaryCountLimit = 500;
        public static readonly long TempTreeCountLimit = 1000;
        public static readonly string SpecialZeroHash = "00000000000000000000000000000000";
        public const int Empty = 0;
        public static readonly int WriteToFileCommandTimeout = 20000;
        public static readonly int WriteToFilePortionSize = 1000;
        public static readonly int BlockingQueueCountLimit = 30000;

        public const double TimeToLiveAfterprocStoppedInMinutes = 15;
    }

    /// <summary>
    /// Bit flags for file operations: bits 0 to 11 mark operation kinds and bits 16 to 23 mark
    /// failures. Each flag is a distinct power of two, so a mask combines them with bitwise OR; for
    /// example Open | Write | WriteFail = 1 + 16 + 524288 = 524305. The fields are static but not
    /// readonly, so any code can change them.
    /// </summary>
    public struct FileOpMask
    {
        public static long Open = 1;
        public static long Create = 2;
        public static long Read = 4;
        public static long Readspecial = 8;
        public static long Write = 16;
        public static long MapRead = 32;
        public static long MapWrite = 64;
        public static long MapReadSpecial = 128;
        public static long Rename = 256;
        public static long Delete = 512;
        public static long Queryinfo = 1024;
        public static long Overwritten = 2048;

        public static long OpenFail = 65536;
        public static long CreateFail = 131072;
        public static long ReadFail = 262144;
        public static long WriteFail = 524288;
        public static long MapFail = 1048576;
        public static long RenameFail = 2097152;
        public static long DeleteFail = 4194304;
        public static long QueryinfoFailed = 8388608;
    }

    /// <summary>
    /// Bit flags for registry operations, one per power of two from 1 to 2097152 (bits 0 to 21),
    /// combined and tested like FileOpMask. With no access modifier, this top-level struct is
    /// internal to the assembly.
    /// </summary>
    struct RegistryOpMask
    {
        public static long DeleteKey = 1;//REG_NOTIFY_CLASS::RegNtPreDeleteKey
        public static long SetValueKey = 2;//REG_NOTIFY_CLASS::RegNtPreSetValueKey
        public static long DeleteValueKey = 4;//REG_NOTIFY_CLASS::RegNtPreDeleteValueKey
        public static long SetInformationKey = 8; //REG_NOTIFY_CLASS::RegNtPreSetInformationKey
        public static long RenameKey = 16; //REG_NOTIFY_CLASS::RegNtPreRenameKey
        public static long EnumerateKey = 32; //REG_NOTIFY_CLASS::RegNtPreEnumerateKey
        public static long EnumerateValueKey = 64;//REG_NOTIFY_CLASS::RegNtPreEnumerateValueKey
        public static long QueryKey = 128;//REG_NOTIFY_CLASS::RegNtPreQueryKey
        public static long QueryValueKey = 256;//REG_NOTIFY_CLASS::RegNtPreQueryValueKey
        public static long QueryMultipleValueKey = 512;//REG_NOTIFY_CLASS::RegNtPreQueryMultipleValueKey
        public static long CreateKey = 1024; //REG_NOTIFY_CLASS::RegNtPreCreateKey
        public static long OpenKey = 2048;//REG_NOTIFY_CLASS::RegNtPreOpenKey
        public static long FlushKey = 4096; //REG_NOTIFY_CLASS::RegNtPreFlushKey
        public static long LoadKey = 8192; //REG_NOTIFY_CLASS::RegNtPreLoadKey
        public static long UnloadKey = 16384;//REG_NOTIFY_CLASS::RegNtPreUnLoadKey
        public static long QueryKeySecurity = 32768;//REG_NOTIFY_CLASS::RegNtPreQueryKeySecurity
        public static long SetKeySecurity = 65536;//REG_NOTIFY_CLASS::RegNtPreSetKeySecurity
        public static long RestoreKey = 131072;//REG_NOTIFY_CLASS::RegNtPreRestoreKey
        public static long SaveKey = 262144;//REG_NOTIFY_CLASS::RegNtPreSaveKey
        public static long ReplaceKey = 524288;//REG_NOTIFY_CLASS::RegNtPreReplaceKey
        public static long CloseKey = 1048576; //REG_NOTIFY_CLASS::RegNtPreKeyHandleClose
        public static long QueryKeyName = 2097152;
    }

}
