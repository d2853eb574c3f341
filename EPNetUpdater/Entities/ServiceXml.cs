namespace EPNetUpdater.Entities
{ 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ServiceXml : System.ICloneable
    {
        private ServiceActionXml action;
        private string name;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ServiceActionXml ServiceAction
        {
            get
            {
                return this.action;
            }
            set
            {
                this.action = value;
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

        public virtual ServiceXml Clone()
        {
            return ((ServiceXml)(this.MemberwiseClone()));
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        
        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<ServiceXml>(this, false, true);
        }
    }
}
