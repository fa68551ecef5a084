/*
 * Who last changed an object and when; both may be null.
 */
using System;

namespace Worm;

public interface IModified
{
    DateTime? ModifiedDate { get; }
    string? ModifiedBy { get; }
}
