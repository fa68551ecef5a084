/*
 * Exposes when and by whom a stored object was created.
 */
using System;

namespace Worm;

public interface ICreated
{
    DateTime? CreatedDate { get; }
    string CreatedBy { get; }
}
