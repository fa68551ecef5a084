namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Kinds of data a value holds: a number (zero) or text (one).
    /// </summary>
    public enum DataType
    {
        Number = 0,
        Text = 1
    }
}
