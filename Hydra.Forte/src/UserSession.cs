using System;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Użytkownik zalogowany w programie.
    /// </summary>
    [DbTable("SSCommon.STLoggedOnUsers", TableFlags.SingleRecord)]
    public sealed class UserSession : DbObject<UserSession>
    {
        /// <summary>
        /// Pobiera lub ustawia identyfikator użytkownika zalogowanego w systemie.
        /// </summary>
        [DbField(FieldFlags.PrimaryKey, "", "", "1")]
        public int Id { get; set; }

        /// <summary>
        /// Pobiera lub ustawia indentyfikator sesji.
        /// </summary>
        [DbField(128)]
        public string SessionId { get; set; }

        /// <summary>
        /// Pobiera lub ustawia identyfikator instancji.
        /// </summary>
        [DbField(128)]
        public string InstanceId { get; set; }

        /// <summary>
        /// Pobiera lub ustawia identyfikator użytkownika.
        /// </summary>
        [DbField(128)]
        public int UserId { get; set; }

        private User _user;

        /// <summary>
        /// Pobiera użytkownika.
        /// </summary>
        public User User => _user ?? (_user = User.Get(UserId));

        /// <summary>
        /// Pobiera lub ustawia aktualną nazwę komputera.
        /// </summary>
        [DbField(128)]
        public string MachineName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę domeny.
        /// </summary>
        [DbField(128)]
        public string DomainName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia systemową nazwę identyfikacji użytkownika.
        /// </summary>
        [DbField("OSUserName", 128)]
        public string SystemName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia datę logowania.
        /// </summary>
        [DbField]
        public DateTime LogonTime { get; set; }

        /// <summary>
        /// Pobiera lub ustawia datę wylogowania.
        /// </summary>
        [DbField]
        public DateTime LogoutTime { get; set; }
    }
}
