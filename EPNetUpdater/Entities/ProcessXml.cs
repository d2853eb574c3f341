namespace EPNetUpdater.Entities
{ 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ProcessXml : System.ICloneable
    {
        private string name;
        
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

        public virtual ProcessXml Clone()
        {
            return ((ProcessXml)(this.MemberwiseClone()));
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        
        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<ProcessXml>(this, false, true);
        }
    }
}
