namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Levels of a choice, with fixed numbers from No (zero) to BlockDocument (seven).
    /// </summary>
    public enum ChoiceOption
    {
        No = 0,
        Ignore = 1,
        Allowed = 2,
        Optional = 3,
        Warning = 4,
        Required = 5,
        Denied = 6,
        BlockDocument = 7
    }
}
