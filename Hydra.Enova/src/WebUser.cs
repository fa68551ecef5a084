/*
 * Represents a web login tied to an operator. When its host type marks a contact person, it also
 * links to that person and their contractors. Password hashes are salted with the user's Guid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Worm;

namespace Hydra.Enova
{
  [DbTable("WebUsers", Flags = TableFlags.Cached)]
  public sealed class WebUser : User<WebUser>
  {
    private Operator _operator;
    private ContactPerson _person;

    #region Properties

    [DbField("Host")] public int HostId { get; set; }
    [DbField("HostType")] public string HostType { get; set; }
    [DbField("Operator")] public int OperatorId { get; set; }

    public Operator Operator => _operator ?? (_operator = Get<Operator>(OperatorId));

    /// <summary>
    /// Any other host type yields null, so Contractor and Contractors then give null and
    /// HasContractor gives false.
    /// </summary>
    public ContactPerson ContactPerson =>
      HostType != "KontaktyOsoby" ? null : (_person ?? (_person = DbObject<ContactPerson>.Get(HostId)));

    public Contractor Contractor => ContactPerson?.Contractor;

    public IEnumerable<Contractor> Contractors =>
      ContactPerson?.PersonContractors.Select(pc => pc.Contractor);

    public bool HasContractor(Contractor contractor)
    {
      // Matches by Id against the person's own contractor or any linked one, and dereferences
      // contractor, so it must not be null.
      return ContactPerson == null
        ? false
        : ContactPerson.ContractorId == contractor.Id || ContactPerson.PersonContractors.Any(pc => pc.ContractorId == contractor.Id);
    }

    #endregion

    #region Methods
    protected override string GetPasswordHash(string password, KeyedHashAlgorithm keyedAlgorithm)
    {
      var bytes = Encoding.Unicode.GetBytes(password);
      var salt = Guid.ToByteArray();
      // The UTF-16 password bytes are followed by the Guid's 16 bytes, so equal passwords hash
      // differently per user.
      var salted = bytes.Concat(salt).ToArray();

      return keyedAlgorithm.ComputeHash(salted).ToHexString();
    }
    #endregion
  }
}
