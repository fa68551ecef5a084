/*
 * Series definition combining a shortcut, a DocumentNumeration period and a template string.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IDocumentSeriesDef : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    string Shortcut { get; set; }
    DocumentNumeration Numeration { get; set; }
    string Template { get; set; }
  }
}
