/*
 * Gives an object a readable and settable integer line number.
 */
namespace Worm;

public interface INumberedLine
{
    int LineNr { get; set; }
}
