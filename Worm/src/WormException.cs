using System;

namespace Worm;

/// <summary>
/// An error raised by the library itself, e.g. for invalid connection parameters.
/// </summary>
public class WormException : Exception
{
    public WormException(string message) : base(message)
    {
    }
}
