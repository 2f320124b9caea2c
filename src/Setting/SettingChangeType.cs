namespace PeldeVia.Setting
{
    /// <summary>
    /// Kind of change reported for settings.
    /// </summary>
    public enum SettingChangeType
    {
        Changed,

        Rollback,

        Items
    }

    /// <summary>
    /// Kind of change made to a setting collection.
    /// </summary>
    public enum Change
    {
        Add,

        Remove,

        Item
    }
}
