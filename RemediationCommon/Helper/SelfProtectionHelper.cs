/*
 * Builds two static lists of the file and folder paths that a configuration file marks as
 * protected. The static Instance initializer runs the private constructor once. The constructor
 * maps placeholder tokens to real Windows folders, reads the configuration XML, selects the
 * deny-rule item entries, and expands each entry into one or two concrete paths. Each path goes
 * into either the folder list or the file list. Failures are logged; because the lists are created
 * before the try, they may be empty or partly filled but are never null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EPNetUtils.Core;
using EPNetDAF;
using EPNetUtils.Helper;

namespace RemediationCommon.Helper
{
    public class SelfProtectionHelper
    {
        enum SpSpecialFolder
        {
            WINDIR = 0,
            WINSYSDIR,
            SYSWOWDIR,
            WINDRVDIR,
            CPAPPDATADIR,
            CPCOMMFILEDIR,
            CPEPSDIR,
            ROOT,
        };

        /// <summary>
        /// Static fields initialize in textual order, so this is declared above Instance to be set
        /// before the constructor's catch block logs through it.
        /// </summary>
        private static readonly System.Type source = typeof(SelfProtectionHelper);

        public static List<string> SelfProtectionFolders { get; private set; }

        public static List<string> SelfProtectionFiles { get; private set; }

        private XmlNodeList _nodes;
        private static Dictionary<SpSpecialFolder, string> _specialFolders;

        private SelfProtectionHelper()
        {
            SelfProtectionFolders = new List<string>();
            SelfProtectionFiles = new List<string>();
            _specialFolders = new Dictionary<SpSpecialFolder, string>();

            try
            {
                FillSpecialFolder();
                var vscoonfig = LoadVsconfigXml();
                _nodes = ParseSelfProtectionPathes(vscoonfig);
                GetSelfProtectionFolders();
            }
            catch (Exception ex)
            {
                ((LoggerBase)EPNetUtils.Helper.Log.CallbackLogManager.Instance).Error(source, "Failed to load self protection configuration", ex);
            }
        }

        private static SelfProtectionHelper Instance = new SelfProtectionHelper();

        private static void FillSpecialFolder()
        {
            _specialFolders[SpSpecialFolder.WINDIR] = Environment.GetEnvironmentVariable("WINDIR");
            _specialFolders[SpSpecialFolder.WINSYSDIR] = Environment.GetFolderPath(Environment.SpecialFolder.System);
            _specialFolders[SpSpecialFolder.SYSWOWDIR] = Path.Combine(_specialFolders[SpSpecialFolder.WINDIR], "SysWOW64");
            _specialFolders[SpSpecialFolder.WINDRVDIR] = Path.Combine(_specialFolders[SpSpecialFolder.WINSYSDIR], "drivers");
            _specialFolders[SpSpecialFolder.CPAPPDATADIR] = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            _specialFolders[SpSpecialFolder.CPCOMMFILEDIR] = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            _specialFolders[SpSpecialFolder.CPEPSDIR] = Path.Combine(EnvironmentHelper.ProgramFiles_x86, "CheckPoint\\Endpoint Security");
            // The parent of the Windows folder, so C:\Windows gives C:\.
            _specialFolders[SpSpecialFolder.ROOT] = new FileInfo(_specialFolders[SpSpecialFolder.WINDIR]).DirectoryName;
        }

        private void GetSelfProtectionFolders()
        {
            string path;
            foreach (XmlNode node in _nodes)
            {
                path = node.Attributes["value"].Value;
                // System-folder entries are also added in their SysWOW64 form, so WINSYSDIR\x.sys
                // yields both <WINDIR>\SysWOW64\x.sys and <System>\x.sys.
                if (path.Contains("WINSYSDIR"))
                    AddSelfProtectionPath(node, ReplaceSpecialFolders(path.Replace("WINSYSDIR", "SYSWOWDIR")).Trim());
                AddSelfProtectionPath(node, ReplaceSpecialFolders(path));
            }
        }

        private void AddSelfProtectionPath(XmlNode node, string path)
        {
            if (IsDirectory(node))
            {
                // Folders always end in a backslash, so the same folder written with or without
                // one is stored once; the duplicate check is case-sensitive.
                if (!path.EndsWith("\\"))
                {
                    path += @"\";
                }
                if (!SelfProtectionFolders.Contains(path))
                    SelfProtectionFolders.Add(path);
            }
            else
            {
                if (!SelfProtectionFiles.Contains(path))
                    SelfProtectionFiles.Add(path);
            }
        }

        private string ReplaceSpecialFolders(string path)
        {
            // Each enum name is replaced as case-sensitive plain text. No token name contains
            // another, so the enumeration order does not change the result.
            foreach (var pair in _specialFolders)
            {
                path = path.Replace(pair.Key.ToString(), pair.Value);
            }
            return path;
        }

        private XmlDocument LoadVsconfigXml()
        {
            try
            {
                string xml = "";
                string vsconfigPath = DAFWrapper.GetSelfProtectionFileName();
                using (new WowHelper(vsconfigPath))
                {
                    xml = File.ReadAllText(vsconfigPath);
                }
                // Drops anything before the XML declaration. If the declaration is missing,
                // IndexOf returns -1 and Substring throws, which reaches callers wrapped in an
                // ApplicationException.
                xml = xml.Substring(xml.IndexOf("<?xml "));
                var vscoonfig = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities during
                // the load.
                vscoonfig.XmlResolver = null;
                vscoonfig.LoadXml(xml);
                return vscoonfig;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("LoadVsconfigXml failed", ex);
            }
        }

        private XmlNodeList ParseSelfProtectionPathes(XmlDocument vscoonfig)
        {
            XmlNode node = vscoonfig.DocumentElement;
            // Selects itementry nodes whose param is filename or path, under ruleentry elements
            // with allow="false" inside the rulegroup named protourfiles, anywhere in the
            // document.
            return node.SelectNodes("//rulegroup[@name=\"protourfiles\"]/ruleentry[@allow=\"false\"]/itementry[@param=\"filename\" or @param=\"path\"]");
        }

        private bool IsDirectory(XmlNode node)
        {
            string srtPath = node.Attributes["value"].Value;
            // A missing operator or context attribute counts as an empty string, so such an entry
            // is treated as a file unless the other attribute marks it as a folder.
            string op = node.Attributes["operator"] != null ? node.Attributes["operator"].Value ?? "" : "";
            string ctx = node.Attributes["context"] != null ? node.Attributes["context"].Value ?? "" : "";
            return ctx == "dirpath" || ctx == "dircontent" || op == "partialnocase";
        }
    }
}
