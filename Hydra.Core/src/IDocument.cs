/*
 * Base document contract adding a serial number, its definition, store, contractor, date, term and
 * description to a named object.
 */
using System;

namespace Hydra.Core
{
  public interface IDocument : INamedObject
  {
    int Serial { get; set; }

    IDocumentDef DocumentDef { get; set; }

    IStore Store { get; set; }

    IContractor Contractor { get; set; }

    DateTime Date { get; set; }

    DateTime Term { get; set; }

    string Description { get; set; }
  }
}
