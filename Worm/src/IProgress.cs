/*
 * Progress state: an optional total, a position, info text and a cancel flag.
 */
namespace Worm;

public interface IProgress
{
    int? Total { get; set; }
    int Position { get; set; }
    string Info { get; set; }

    bool Cancel { get; set; }
}
