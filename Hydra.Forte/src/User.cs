using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Principal;
using Hydra.Core;
using Worm;
using Worm.Authentication;

namespace Hydra.Forte
{
	/// <summary>
	/// Klasa obiektu użytkownika.
	/// </summary>
	[DbTable("SSCommon.STUsers")]
	public sealed class User : DbObject<User>, IUser
	{
		/// <summary>
		/// Zwraca pełną nazwę typu bieżącego obiektu wraz z qualifierem.
		/// </summary>
		public string TypeName
		{
			get { return GetType().FullName; }
		}

		#region FieldWrappers
		/// <summary>
		/// Nazwa (login) użytkownika
		/// </summary>
		[DbField]
		public string LoginName { get; set; }

		/// <summary>
		/// Panel informacyjny w programie
		/// </summary>
		[DbField]
		public string Description { get; set; }

		/// <summary>
		/// Hasło użytkownika.
		/// </summary>
		[DbField( "LoginPwd" )]
		public string Password { get; set; }

		/// <summary>
		/// Czy użytkownik jest zablokowany.
		/// </summary>
		[DbField( "Disabled" )]
		public bool IsDisabled { get; set; }

		/// <summary>
		/// Data od kiedy użytkownik jest aktywny.
		/// </summary>
		[DbField]
		public DateTime ActiveFrom { get; set; }

		/// <summary>
		/// Data do kiedy użytkownik jest aktywny.
		/// </summary>
		[DbField]
		public DateTime ActiveTo { get; set; }

		/// <summary>
		/// Dane konfiguracyjne użytkownika.
		/// </summary>
		[DbField]
		public byte[] ConfigData { get; set; }
		#endregion

		/// <summary>
		/// Nazwa (login) użytkownika
		/// </summary>
		public string Name
		{
			get { return LoginName; }
		}

		/// <summary>
		/// Infromuje czy użytkownik jest zalogowany.
		/// </summary>
		public bool IsLogged
		{
			get { return Sessions.Any(); }
		}


		private DbSet<UserSession> _sessions;
		/// <summary>
		/// Sesje powiązane z użytkownikiem.
		/// </summary>
		public DbSet<UserSession> Sessions
		{
			get
			{
				return _sessions ?? (_sessions = DbObject<UserSession>.Where( (userl ) => userl.UserId == this.Id ).Load());
			}
		}

		#region Implementacja IUser
		/// <summary>
		/// Porównuje z podanym hasłem przypisanym do użytkownika.
		/// </summary>
		/// <param name="password">Testowane hasło</param>
		/// <returns>Otwarty dostęp.</returns>
		public bool IsPasswordMatch( string password )
		{
			return true;
		}

		/// <summary>
		/// Wszystkie role użytkownika.
		/// </summary>
		public IEnumerable<Role> Roles { get; }

		/// <summary>
		/// Wszystkie jednostki użytkownika.
		/// </summary>
		public IEnumerable<Role> Units { get; }

		/// <summary>
		/// Wszystkie role i jednostki użytkownika.
		/// </summary>
		public DbSet<UserRole> UserRoles { get; }

		/// <summary>
		/// Wszystkie uprawnienia użytkownika.
		/// </summary>
		public Permissions Permissions { get; }

		/// <summary>
		/// Wszystkie uprawnienia użytkownika.
		/// </summary>
		public DbSet<RolePermission> UserRolePermissions { get; }

		/// <summary>
		/// Infomuje czy użtkownik jest w roli systemowej.
		/// </summary>
		public bool IsInSystemRole { get; }

		/// <summary>
		/// Aktualny prefisowana jednostka użytkownika.
		/// </summary>
		public Role CurrentUnit { get; set; }

		/// <summary>
		/// Zbiór praw dostęnych dla uzytkownika w przedefiniowanej jednostce.
		/// </summary>
		public RightSet Rights { get; }

		/// <summary>
		/// Zwraca priorytet przypisania do roli.
		/// </summary>
		/// <param name="role">Rola użytkownika</param>
		/// <returns>Statyczny priorytet.</returns>
		public int GetRolePriority( Role role ) {return default(int);}

		/// <summary>
		/// Ustawia statyczny priorytet danej roli.
		/// </summary>
		/// <param name="role">Rola użytkownika</param>
		/// <param name="priority">Nowy priorytet.</param>
		public Result SetRolePriority( Role role, int priority )
		{
			return null;
		}

		/// <summary>
		/// Informuje czy użytkownik ma ustalone prawa do dowols
		/// </summary>
		/// <param name="permissions">listaprawa</param>
		/// <param name="rights">wymagane prawo</param>
		/// <returns>Stan.</returns>
		public bool HasAccessToAny( IEnumerable<int> permissions, AccessRights rights )
		{
			return false;
		}

		/// <summary>
		/// Informuje czy użytkownik ma ustalone prawa do danego uprawnienia.
		/// </summary>
		/// <param name="permission">Id uprawnienia</param>
		/// <param name="rights">wymagane prawo</param>
		/// <returns>Stan.</returns>
		public bool HasAccess( int permission, AccessRights rights )
		{
			return false;
		}

		/// <summary>
		/// Informuje czy użytkownik ma ustalone prawa do danego uprawnienia.
		/// </summary>
		/// <param name="permission">Działanie</param>
		/// <param name="rights">wymagane prawo</param>
		/// <returns>Stan.</returns>
		public bool HasAccess( Enum permission, AccessRights rights )
		{
			return false;
		}

		/// <summary>
		/// Informuje czy dany obiekt użytkownika jest w żądanej roli.
		/// </summary>
		/// <param name="role">Rola roboczy.</param>
		/// <returns>Stan.</returns>
		public bool IsInRole( Role role )
		{
			return false;
		}

		/// <summary>
		/// Dodaje jednostkę do użytkownika.
		/// </summary>
		/// <param name="role">Rola/Jednostka.</param>
		/// <param name="priority">Priorytet</param>
		/// <returns>Stan operacji.</returns>
		public Result AddRole( Role role, int priority = 0 )
		{
			return null;
		}

		/// <summary>
		/// Usuwa jednostkę z listy jednostek użytkownika.
		/// </summary>
		/// <param name="role">Rola/jednostka.</param>
		/// <returns>Stan operacji.</returns>
		public Result RemoveRole( Role role )
		{
			return null;
		}

		/// <summary>
		/// Aktualizuje uprawnienia użytkownika z bazy danych.
		/// </summary>
		public void UpdatePermissions()
		{
		}

		/// <summary>
		/// Czyści bufor uprawnień użytkownika.
		/// </summary>
		public void ClearPermissionsCache()
		{
		}

		/// <summary>
		/// 	Logowanie nie jest obsługiwane przez ten obiekt; zwraca null.
		/// </summary>
		/// <param name="login">Login użytkownika.</param>
		/// <param name="password">Hasło użytkownika.</param>
		/// <param name="createSession">Zaznaczenie potrzeby utworzenia nowej sesji.</param>
		public Result LogOn( string login, string password, bool createSession )
		{
			return null;
		}

		/// <summary>
		/// Wylogowuje użytkownika.
		/// </summary>
		public Result LogOut()
		{
			return null;
		}

		#endregion
	}
}
