using System.Collections.Generic;
using System.Xml.Serialization;
using EPNetUtils.Helper;

namespace EpNetUpdater.Entities
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false, ElementName = "Message")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class MessageXML
    {
        private List<ReloadServiceXML> reloadServicesXml;

        public MessageXML()
        {
            this.reloadServicesXml = new List<ReloadServiceXML>();
        }


        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Service", IsNullable = false)]
        public List<ReloadServiceXML> ReloadServices
        {
            set { this.reloadServicesXml = value; }
            get { return this.reloadServicesXml; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute]
        public string ID { get; set; }


        #region Overrides of Object

        /// <summary>
        ///     Returns a formatted <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>
        ///     A formatted <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </returns>
        public override string ToString()
        {
            return XMLHelper.XMLSerialize(this, false, true);
        }

        #endregion
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReloadServiceXML
    {
        private List<ReloadFileXML> reloadFileXML;

        public ReloadServiceXML()
        {
            this.reloadFileXML = new List<ReloadFileXML>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("File")]
        public List<ReloadFileXML> Files
        {
            set { this.reloadFileXML = value; }
            get { return this.reloadFileXML; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute]
        public string Name { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReloadFileXML
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute]
        public string Name { get; set; }
    }
}
