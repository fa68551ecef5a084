using System.Collections.Generic;

namespace Worm;

public interface ITreeLine : INumberedLine
{
    int Id { get; }
    int? ParentId { get; set; }
    ITreeLine? Parent { get; set; }
    int LevelLineNr { get; set; }
    /// <summary>
    /// Full line number: e.g. "3.1.2.10.2"
    /// </summary>
    string TreeLineNr { get; }
    /// <summary>
    /// Check if we can parent an instance to one of the Nodes
    /// </summary>
    Result CanBeParentOf(IEnumerable<ITreeLine> nodes);
}
