namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// The quantity methods of a process under their short name.
    /// </summary>
    public static class QuanityMethod
    {
        public const QuanityMethodType DontCount = QuanityMethodType.DontCount;
    }
}
