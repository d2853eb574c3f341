using System;
using System.Collections.Generic;
using System.Linq;

namespace EPNetUpdater.Entities
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false, ElementName="Update")]
    public class UpdateXml : System.ICloneable
    {
        private System.Collections.Generic.List<ArchiveXml> archives;
        private System.Collections.Generic.List<RegistrysTaskXml> registries;
        private string version;
        
        public UpdateXml()
        {
            this.registries = new System.Collections.Generic.List<RegistrysTaskXml>();
            this.archives = new System.Collections.Generic.List<ArchiveXml>();
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Archive", IsNullable=false)]
        public System.Collections.Generic.List<ArchiveXml> Archives
        {
            get
            {
                return this.archives;
            }
            set
            {
                this.archives = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("RegistryTask", IsNullable=false)]
        public System.Collections.Generic.List<RegistrysTaskXml> Registries
        {
            get
            {
                return this.registries;
            }
            set
            {
                this.registries = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        public virtual UpdateXml Clone()
        {
            return ((UpdateXml)(this.MemberwiseClone()));
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }

        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<UpdateXml>(this, false, true);
        }

        public ArchiveXml GetUpdaterArchive()
        {
            return Archives.FirstOrDefault(arch => arch.UpdaterArchive);
        }

        public IEnumerable<ArchiveXml> GetRegularArchives()
        {
            return Archives.Where(arch => !arch.UpdaterArchive);
        }
    }
}
