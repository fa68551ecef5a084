// Stand-in for ClientCenter.Cacher, the licence cache client of the licence server (not to be had).
// Only the member the web app calls: the place of the cache file. It holds no licence and answers
// no licence question, so no check can pass through it.
namespace ClientCenter
{
    public static class Cacher
    {
        public static string StorageFile { get; set; }
    }
}
