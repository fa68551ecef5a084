/*
 * Stored staff record holding a first name and a Name.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IEmployee : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    string FirstName { get; set; }

    string Name { get; set; }
  }
}
