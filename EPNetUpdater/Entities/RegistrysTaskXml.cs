namespace EPNetUpdater.Entities
{ 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RegistrysTaskXml : System.ICloneable
    {
        private System.Collections.Generic.List<ServiceXml> services;
        private TaskActionXml taskAction;
        private string key;
        private string value;
        private string data;
        private RegistryTypeXml type;
        private string backupData;
        private bool force;

        public RegistrysTaskXml()
        {
            this.services = new System.Collections.Generic.List<ServiceXml>();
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
        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RegistryTypeXml Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BackupData
        {
            get
            {
                return this.backupData;
            }
            set
            {
                this.backupData = value;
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

        
        public virtual RegistrysTaskXml Clone()
        {
            return ((RegistrysTaskXml)(this.MemberwiseClone()));
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        
        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<RegistrysTaskXml>(this, false, true);
        }
    }
}
