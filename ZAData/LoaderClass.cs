namespace ZAData
{
    /// <summary>
    /// Names this assembly, whose embedded resources are the policy templates and the database
    /// scripts (SQL.za-count.sql: how many scripts; SQL.za-NNNN.sql: the scripts in order).
    /// </summary>
    public class LoaderClass
    {
    }
}
