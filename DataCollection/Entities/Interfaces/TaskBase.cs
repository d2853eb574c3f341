/*
 * Runs one data-collection task on its own background thread. A subclass's Run calls Collect,
 * which turns queued and generic files into collectors and copies their data into a new GUID-named
 * folder under ProgramData. It then zips and encrypts that data, writes request metadata and the
 * encrypted key beside it, packs the folder into one zip and uploads it to the destination
 * servers. Stop sets SignalToStop and signals Event for Run to notice, then joins the thread, so
 * Start must come first. Policy storage and zip size limits apply to every task type except Cli.
 */
using DataCollection.Const;
using DataCollection.Data;
using DataCollection.Entities.DataCollectionTypes;
using DataCollection.Entities.ServersTypes;
using DataCollection.Helper;
using DataCollection.Parsers;
using DataCollection.Settings;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace DataCollection.Entities.Interfaces
{
    public abstract class TaskBase
    {
        private static Type _source = typeof(TaskBase);
        public abstract void Run();

        /// <summary>
        /// Guarded by locking the list itself. FillDataTypesList turns its entries into collectors
        /// and then empties it.
        /// </summary>
        protected List<string> filesToCollect { get; set; }
        private System.Threading.Thread _t;

        protected Parsers.Archive Archive { get; set; }
        protected Boolean SignalToStop { get; set; }
        /// <summary>
        /// Auto-reset, so each Set releases one waiting thread and then resets. Stop uses it to end
        /// a wait early.
        /// </summary>
        protected AutoResetEvent Event = new AutoResetEvent(false);
        protected List<Data.DataTypeBase> DataTypes { get; set; }
        protected List<ServerTypeBase> DestServers { get; set; }

        /// <summary>
        /// The server list is built once here, from Archive.Task.DestServers as it stands at
        /// construction.
        /// </summary>
        public TaskBase(Archive archive)
        {
            this.Archive = archive;
            this.FillServerList();
            this.SignalToStop = false;
            this.filesToCollect = new List<string>();
        }

        public void Start()
        {
            this._t = new System.Threading.Thread(this.Run);
            this._t.IsBackground = true;
            this._t.Start();
        }

        public virtual void Stop()
        {
            this.SignalToStop = true;
            this.Event.Set();
            // Blocks until Run returns, so Run must end once the flag is set or Stop never
            // returns.
            this._t.Join();
        }

        protected void Collect()
        {
            try
            {
                // Cli tasks skip the storage check. Other tasks stop before creating anything when
                // files already in the base folder exceed MaxStorageSize.
                if (Archive.Task.Type != TaskType.Cli && this.BiggerThenMaxStoregeSize())
                {
                    return;
                }

                // A new GUID per call keeps repeated collections in separate folders. The final
                // archive is this path plus .zip, so it lands in the base folder that
                // BiggerThenMaxStoregeSize measures.
                string taskDir = Path.Combine(Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Endpoint Security\TPCommon\DataCollection"), System.Guid.NewGuid().ToString());
                string collectDir = Path.Combine(taskDir, @"CollectedData");

                this.FillDataTypesList();
                // Returning before any directory is created means a task with nothing to collect
                // leaves nothing on disk.
                if (this.FilesToCollectCount() == 0)
                {
                    CallbackLogManager.Instance.Error(_source, "Files to collect count are 0, zip will not generated");
                    return;
                }

                Directory.CreateDirectory(taskDir);
                Directory.CreateDirectory(collectDir);

                DataTypes.ForEach(dataType => { dataType.Collect(collectDir); });
                XmlHelper.WriteTaskMetadata(collectDir, this.Archive.DataToCollect);

                string collectedZipFullPath = Path.Combine(taskDir, @"Temp_.zip");
                // The plain zip is deleted right after encryption. Only CollectedData.zip, the
                // server list XML and the Key file remain in taskDir to be packed.
                ZipFile.CreateFromDirectory(collectDir, collectedZipFullPath);
                IOHelper.DeleteFolder(collectDir);

                string encryptionDataZipPath = Path.Combine(taskDir, @"CollectedData.zip");
                // The returned key bytes are written Base64-encoded to the Key file by
                // SetRequestInfo.
                byte[] encryptedSymmetricKey = Helper.CryptoHelper.EncryptZip(collectedZipFullPath, encryptionDataZipPath);
                System.IO.File.Delete(collectedZipFullPath);
                this.SetRequestInfo(taskDir, encryptedSymmetricKey);

                string resultZipFullPath = taskDir + ".zip";
                ZipFile.CreateFromDirectory(taskDir, resultZipFullPath);
                IOHelper.DeleteFolder(taskDir);

                if (Archive.Task.Type != TaskType.Cli)
                {
                    // Both sides are whole megabytes. For example, a 5,767,168-byte zip divides to
                    // 5.5 and truncates to 5, so it passes a MaxZipSize of 5.
                    long zipSize = GetZipSize(resultZipFullPath);
                    if (Policy.Instance.Info.MaxZipSize < zipSize)
                    {
                        CallbackLogManager.Instance.ErrorFormat(_source, "Size: {0} MB bigger then the size: {1}, allowed by policy", zipSize, Policy.Instance.Info.MaxZipSize);
                        File.Delete(resultZipFullPath);
                        return;
                    }
                }

                // When any upload fails, the result zip is kept in the base folder and counts
                // toward the storage limit of later runs.
                if (this.Upload(resultZipFullPath))
                {
                    File.Delete(resultZipFullPath);
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so the calling thread keeps going. Folders
                // created before the failing step stay on disk.
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during collect for: {0}, {1}, exeption: {2}", Archive.Task.Type.ToString(), Archive.Task.Info, e.ToString());
            }
        }

        private bool Upload(string zipToUploadPath)
        {
            // Returns false once the servers have been released, which keeps the result zip on
            // disk.
            if (DestServers == null)
                return false;

            // Every server is tried even after one fails. The result is true only when each upload
            // succeeds.
            bool res = true;
            foreach (var server in this.DestServers)
            {
                if (!server.WebUploadFile(zipToUploadPath))
                    res = false;
            }

            // Servers are disposed and the list is nulled after one upload round. A later Collect
            // on the same task therefore finds DestServers null.
            this.ReleaseDestServers();
            return res;
        }

        private void ReleaseDestServers()
        {
            if (this.DestServers == null)
                return;

            foreach (var server in this.DestServers)
            {
                if (server != null && server != null)
                    server.Dispose();
            }

            this.DestServers = null;
        }

        private void FillServerList()
        {
            this.DestServers = new List<ServerTypeBase>();
            this.Archive.Task.DestServers.ForEach(destServers => { this.DestServers.Add(ServerTypeFactory.GetServer(destServers)); });
        }

        private void FillDataTypesList()
        {
            this.DataTypes = new List<DataTypeBase>();

            // The task's Info string picks the event type. Only AntexDumpGeneration and
            // EFRreportGeneration add per-file collectors; any other type adds none from the
            // queue.
            EventType eventType = EnumsHelper.FromStringToEventTypeEnum(Archive.Task.Info);
            // The list is taken whole under its lock, so a file that an on-event task's watcher
            // adds meanwhile waits for the next collection.
            lock (this.filesToCollect)
            {
                switch (eventType)
                {
                    case EventType.AntexDumpGeneration:
                        this.filesToCollect.ForEach(file => { DataTypes.Add(new AntexDumpFiles(file, Archive.DataToCollect.AntexDump)); });
                        break;
                    case EventType.EFRreportGeneration:
                        this.filesToCollect.ForEach(file => { DataTypes.Add(new EFRReport(file, Archive.DataToCollect.ForensicsReport)); });
                        break;
                }
                this.filesToCollect.Clear();
            }

            // Generic files are added for every event type, after the queued files.
            Archive.DataToCollect.Generic.GenericFiles.ForEach(genericFile => { DataTypes.Add(new GenericInfo(genericFile)); });
        }

        private int FilesToCollectCount()
        {
            int count = 0;
            if (this.DataTypes.Count != 0)
            {
                // Sums the files each collector reports. When all collectors report none, the
                // result is 0 and Collect stops.
                this.DataTypes.ForEach(dt => { count += dt.GetFileToCollect().Count; });
            }
            return count;
        }

        private bool BiggerThenMaxStoregeSize()
        {
            Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Endpoint Security\TPCommon\DataCollection"));
            List<string> files = Directory.GetFiles(Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Endpoint Security\TPCommon\DataCollection"), "*.*", SearchOption.TopDirectoryOnly).ToList();
            // Only files directly in the base folder count, and integer division truncates the
            // total. For example, three 2.6 MB result zips sum to 7.8 MB, read as 7.
            long maxStorageSize = FileHelper.GetFilesSize(files) / (1024 * 1024);
            if (Policy.Instance.Info.MaxStorageSize < maxStorageSize)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Storege size: {0} MB bigger then the size: {1}, allowed by policy", maxStorageSize, Policy.Instance.Info.MaxStorageSize);
                return true;
            }
            return false;
        }

        private long GetZipSize(string zipPath)
        {
            System.IO.FileInfo zipInfo = new System.IO.FileInfo(zipPath);
            // Truncated to whole megabytes, so any zip under 1 MB reads as 0.
            return zipInfo.Length / (1024 * 1024);
        }

        private void SetRequestInfo(string taskDir, byte[] encryptedSymmetricKey)
        {
            var parserXmlRequestInfo = new ParserXmlRequestInfo();
            parserXmlRequestInfo.DestServers = Archive.Task.DestServers;
            parserXmlRequestInfo.ID = Policy.Instance.InternalInfo.ID;

            // Domain, user and machine names each fall back to a fixed marker when blank.
            // Otherwise, the name is replaced by the StringHelper.StringToMD5 output when the
            // policy's list holds DN, UN or MN respectively.
            string domainName = EnvironmentHelper.GetDomainName();
            if (StringHelper.IsNullOrWhiteSpace(domainName))
            {
                domainName = "__d_n_f"; // can't find domain name
            }
            else
            {
                domainName = Policy.Instance.Info.ObfuscationTypes.Exists(ot => ot == ObfuscationTypes.DN) ? StringHelper.StringToMD5(domainName, true) : domainName;
            }
            parserXmlRequestInfo.DomainName = domainName;

            string logonUserName = EnvironmentHelper.GetLogonUserName();
            if (StringHelper.IsNullOrWhiteSpace(logonUserName))
            {
                logonUserName = "__u_t_f"; // can't find user name
            }
            else
            {
                logonUserName = Policy.Instance.Info.ObfuscationTypes.Exists(ot => ot == ObfuscationTypes.UN) ? StringHelper.StringToMD5(logonUserName, true) : logonUserName;
            }
            parserXmlRequestInfo.UserName = logonUserName;

            string machineName = Environment.MachineName;
            if (StringHelper.IsNullOrWhiteSpace(machineName))
            {
                machineName = "__m_n_f"; // can't find machine name
            }
            else
            {
                machineName = Policy.Instance.Info.ObfuscationTypes.Exists(ot => ot == ObfuscationTypes.MN) ? StringHelper.StringToMD5(machineName, true) : machineName;
            }
            parserXmlRequestInfo.MachineName = machineName;

            string environment = RegistrysHelper.ReadSoftwareRegistryKeyValue(@"WeldeVel\EFR", "EFRInstallMode");
            // Any registry value other than the three known modes, including a missing one, is
            // reported as SBA.
            if(environment != "Standalone" && environment != "Automation" && environment != "SEF")
            {
                environment = "SBA";
            }
            parserXmlRequestInfo.Environment = environment;

            // Passed through exactly as read, with no fallback when the value is absent.
            string CK = RegistrysHelper.ReadSoftwareRegistryKeyValue(@"WeldeVel\Endpoint Security\TPCommon", "CK");
            parserXmlRequestInfo.CK = CK;
            XmlHelper.WriteServerList(taskDir, parserXmlRequestInfo);

            // The Key file sits beside CollectedData.zip in taskDir, so both end up in the final
            // archive.
            File.WriteAllText(Path.Combine(taskDir, "Key"), Convert.ToBase64String(encryptedSymmetricKey));
        }
    }
}
