/*
 * Holds the company, user and password used to open a session, and stores them as one encrypted
 * Base64 string through Worm's Crypto. Serialize tab-joins the three text fields before
 * encrypting, and Deserialize reverses this when given a Crypto that can decrypt that output.
 * Integrated is never stored, so a round trip always comes back with Integrated false.
 */
using System;
using Worm.Tools;

namespace Hydra.Core
{
  /// <summary>
  /// Establishes credentials for opening an application session with the database
  /// </summary>
  public sealed class SessionCredential : IEquatable<SessionCredential>
  {
    public string Company { get; set; }

    public string User { get; set; }

    public string Password { get; set; }

    public bool Integrated { get; set; }

    public SessionCredential()
    {
    }

    public SessionCredential(string company, string user, string password, bool integrated = false)
    {
      Company = company;
      User = user;
      Password = password;
      Integrated = integrated;
    }

    public string Serialize(Crypto crypto)
    {
      return crypto.EncryptToBase64String(string.Join("\t", Company, User, Password));
    }

    public static SessionCredential Deserialize(Crypto crypto, string serialized)
    {
      if (!string.IsNullOrEmpty(serialized))
      {
        try
        {
          // Splitting into at most three parts keeps any tab in the password inside the last
          // field; fewer than three parts make the indexing throw, which is caught below.
          var credentials = crypto.DecryptBase64String(serialized).Split(new[] {'\t'}, 3);
          return new SessionCredential(credentials[0], credentials[1], credentials[2]);
        }
        catch
        {
          //ignored
        }
      }

      // Empty input, or any failure while decrypting or splitting, yields a credential whose
      // fields are all null.
      return new SessionCredential();
    }

    #region IEquatable

    public bool Equals(SessionCredential other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return string.Equals(Company, other.Company)
             && string.Equals(User, other.User)
             && string.Equals(Password, other.Password)
             && Integrated == other.Integrated;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      var credential = obj as SessionCredential;
      return credential != null && Equals(credential);
    }

    /// <summary>
    /// Integrated is left out of the hash, which still agrees with Equals because equal credentials
    /// share the same three strings.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hashCode = (Company?.GetHashCode() ?? 0);
        hashCode = (hashCode*397) ^ (User?.GetHashCode() ?? 0);
        hashCode = (hashCode*397) ^ (Password?.GetHashCode() ?? 0);
        return hashCode;
      }
    }

    public static bool operator ==(SessionCredential left, SessionCredential right)
    {
      // The static object.Equals is true for two nulls and false for one null, and otherwise calls
      // the overridden Equals.
      return Equals(left, right);
    }

    public static bool operator !=(SessionCredential left, SessionCredential right)
    {
      return !Equals(left, right);
    }

    #endregion
  }
}
