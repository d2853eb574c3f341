namespace EPNetUpdater.Entities
{
    public enum TaskActionXml
    {
        Add,
        Update,
        Delete,
        Replace
    }

    /// <summary>
    /// In rising strength: where two entries name one service, the later member wins.
    /// </summary>
    public enum ServiceActionXml
    {
        None,
        Reload,
        Restart
    }

    public enum RegistryTypeXml
    {
        String,
        ExpandString,
        MultiString,
        DWord,
        QWord,
        Binary
    }
}
