namespace EPNetUtils.Attribute
{
    /// <summary>
    /// The text form of an enum member.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class StringAttribute : System.Attribute
    {
        public StringAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
