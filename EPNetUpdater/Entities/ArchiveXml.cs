namespace EPNetUpdater.Entities
{ 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ArchiveXml : System.ICloneable
    {
        private System.Collections.Generic.List<FileSystemTask> tasks;
        private string name;
        private string sHA1;
        private bool updaterArchive;

        public ArchiveXml()
        {
            this.tasks = new System.Collections.Generic.List<FileSystemTask>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FileTask", typeof(FileTaskXML))]
        [System.Xml.Serialization.XmlElementAttribute("DirTask", typeof(DirTaskXML))]
        public System.Collections.Generic.List<FileSystemTask> Tasks
        {
            get
            {
                return this.tasks;
            }
            set
            {
                this.tasks = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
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
        public bool UpdaterArchive
        {
            get
            {
                return this.updaterArchive;
            }
            set
            {
                this.updaterArchive = value;
            }
        }

        
        public virtual ArchiveXml Clone()
        {
            return ((ArchiveXml)(this.MemberwiseClone()));
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        
        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<ArchiveXml>(this, false, true);
        }
    }
}
