/*
 * Records application messages as database rows: each new entry stamps its creation time and, when
 * a user is logged in, that user's login name. The static Create overloads turn the messages of a
 * Result, or a single text, into rows and save them at once.
 */
using System;
using Worm.Authentication;

namespace Worm.Ui.Core
{
  public class ApplicationLog : DbObject<ApplicationLog>, ICreated
  {
    public ApplicationLog()
    {
      CreatedDate = Factory.DbNow;
      if (Session.IsUserLogged)
        CreatedBy = Session.LoggedUser.LoginName;
    }

    [DbField(FieldFlags.Protected | FieldFlags.ReadOnly)]
    public DateTime? CreatedDate { get; protected set; }

    [DbField(FieldFlags.ReadOnly)]
    public string CreatedBy { get; protected set; }

    [DbField(int.MaxValue)]
    public string Text { get; set; }

    [DbField(FieldFlags.Protected)]
    public ResultMessageType Type { get; set; }

    [DbField(100, FieldFlags.ReadOnly)]
    public string Site { get; set; }

    [DbField(100, FieldFlags.ReadOnly)]
    public string Property { get; set; }

    public static void Create(Result result)
    {
      if (result == null)
        return;

      foreach (var msg in result.Messages)
        Create(msg.Text, msg.Type, msg.Site, msg.PropertyName);
    }

    static void Create(string text, ResultMessageType type, string site, string propertyName)
    {
      // Logging is skipped without a word when there is no provider or the connection check fails,
      // so callers never get an error from writing the log.
      if (Factory.Provider == null || Factory.Provider.CheckConnection().Fail)
        return;

      var log = new ApplicationLog { Text = text, Type = type, Site = site, Property = propertyName };
      log.Save();
    }

    public static void Create(string message, ResultMessageType type)
    {
      Create(message, type, null, null);
    }
  }
}
