namespace Hydra.Enova
{
    /// <summary>
    /// Rodzaj zmiany zapisanej w ChangeInfos.
    /// </summary>
    public enum ChangeType
    {
        None = 0,
        Added = 1,
        Modified = 2,
        Deleted = 3
    }
}
