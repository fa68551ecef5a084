namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// States of a document; HMDocument.SaveStoreDocument saves New, Buffor and Buffered ones to
    /// the ERP buffer.
    /// </summary>
    public enum DocumentState
    {
        New = 0,
        Buffor = 1,
        Buffered = 2,
        Normal = 3,
        Approved = 4,
        Accomplish = 5,
        Stabilized = 6,
        LocationMoved = 7
    }
}
