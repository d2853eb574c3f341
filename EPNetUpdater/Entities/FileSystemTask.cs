using System;

namespace EPNetUpdater.Entities
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public abstract class FileSystemTask : IFileSystemTask, System.ICloneable
    {
        private System.Collections.Generic.List<ServiceXml> services;
        private System.Collections.Generic.List<ProcessXml> processDependencies;
        private TaskActionXml taskAction;
        private string srcPath;
        private string destPath;
        private string backupPath;
        private string sHA1;
        private bool isInjected;
        private bool force;

        public FileSystemTask()
        {
            this.services = new System.Collections.Generic.List<ServiceXml>();
            this.processDependencies = new System.Collections.Generic.List<ProcessXml>();
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Service", IsNullable=false)]
        public System.Collections.Generic.List<ServiceXml> Services
        {
            get
            {
                return this.services;
            }
            set
            {
                this.services = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Process", IsNullable=false)]
        public System.Collections.Generic.List<ProcessXml> ProcessDependencies
        {
            get
            {
                return this.processDependencies;
            }
            set
            {
                this.processDependencies = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TaskActionXml TaskAction
        {
            get
            {
                return this.taskAction;
            }
            set
            {
                this.taskAction = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SrcPath
        {
            get
            {
                if (this.srcPath == null)
                {
                    return this.srcPath;
                }

                return Environment.ExpandEnvironmentVariables(this.srcPath);
            }
            set
            {
                this.srcPath = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DestPath
        {
            get
            {
                if (this.destPath == null)
                {
                    return this.destPath;
                }

                return Environment.ExpandEnvironmentVariables(this.destPath);
            }
            set
            {
                this.destPath = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BackupPath
        {
            get
            {
                if (this.backupPath == null)
                {
                    return this.backupPath;
                }

                return Environment.ExpandEnvironmentVariables(this.backupPath);
            }
            set
            {
                this.backupPath = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SHA1
        {
            get
            {
                return this.sHA1;
            }
            set
            {
                this.sHA1 = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsInjected
        {
            get
            {
                return this.isInjected;
            }
            set
            {
                this.isInjected = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Force
        {
            get
            {
                return this.force;
            }
            set
            {
                this.force = value;
            }
        }

        public abstract bool Exists();

        public abstract bool IsExistBySHA1();

        public abstract string ComputeSHA1();

        public abstract string ComputeBackupSHA1();

        public abstract FileSystemTask CreateInstance();

        public abstract void Copy();

        public abstract void RestoreBackup();

        public abstract void CreateBackup();

       
        public virtual FileSystemTask Clone()
        {
            return ((FileSystemTask)(this.MemberwiseClone()));
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        
        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<FileSystemTask>(this, false, true);
        }
    }
}
