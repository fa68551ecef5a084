/*
 * Base for objects that record when they were created and when they last changed.
 */
using System;

namespace Worm.Ui.Core
{
  public abstract class TimestampedObject<T> : GuidObject<T>
    where T : TimestampedObject<T>, new()
  {
    [DbField]
    public DateTime CreatedDate { get; protected set; }

    [DbField(FieldFlags.ReadOnly)]
    public DateTime? ModifiedDate { get; protected set; }

    protected override void OnBeforeSave(Result result)
    {
      // The stamps are set before the base hook runs: new objects get CreatedDate, and changed
      // existing ones get ModifiedDate.
      if (IsNew)
        CreatedDate = Factory.DbNow;

      else if (IsChanged)
        ModifiedDate = Factory.DbNow;
      
      base.OnBeforeSave(result);
    }
  }
}
