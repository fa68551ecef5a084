using System;
using System.Collections.Generic;

namespace Worm.Authentication
{
    /// <summary>
    /// Опредеяет базовый интерфейс объекта пользователь
    /// </summary>
    public interface IUser : IDbObject
    {
        string TypeName { get; }
        /// <summary>
        /// Имя пользователя
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Логин
        /// </summary>
        string LoginName {get;}

        /// <summary>
        /// Пароль
        /// </summary>
        string Password{set;}

        /// <summary>
        /// Выполнен ли вход
        /// </summary>
        bool IsLogged { get; }

        /// <summary>
        /// Заблокирован
        /// </summary>
        bool IsDisabled { get;}

        bool IsInSystemRole { get; }

        /// <summary>
        /// Текущая должность
        /// </summary>
        Role CurrentUnit { get; set; }

        RightSet Rights { get; }

        /// <summary>
        /// Роли
        /// </summary>
        IEnumerable<Role> Roles { get; }

        /// <summary>
        /// Должности
        /// </summary>
        IEnumerable<Role> Units { get; }

        /// <summary>
        /// Роли пользователя
        /// </summary>
        DbSet<UserRole> UserRoles { get;}

        /// <summary>
        /// Права текущего пользователя
        /// </summary>
        Permissions Permissions { get;   }

        /// <summary>
        /// Права, полученные пользователем через роли
        /// </summary>
        DbSet<RolePermission> UserRolePermissions { get; }

        /// <summary>
        /// Проверка прав доступа к любой из списка
        /// </summary>
        bool HasAccessToAny(IEnumerable<int> permissions, AccessRights rights);

        /// <summary>
        /// Имеет ли право на доступ
        /// </summary>
        bool HasAccess(int permission, AccessRights rights);

        /// <summary>
        /// Имеет ли право на доступ
        /// </summary>
        bool HasAccess(Enum permission, AccessRights rights);

        #region Role methods

        /// <summary>
        /// Добавить роль
        /// </summary>
        Result AddRole(Role role, int priority = 0);

        /// <summary>
        /// Удалить роль
        /// </summary>
        Result RemoveRole(Role role);

        /// <summary>
        /// Состоит ли пользоваетель в указанной роли,
        /// </summary>
        bool IsInRole(Role role);

        int GetRolePriority(Role role);

        Result SetRolePriority(Role role, int priority);

        #endregion

        #region Log methods

        Result LogOn(string login, string password, bool createSession);

        Result LogOut();

        bool IsPasswordMatch(string password);

        void UpdatePermissions();

        void ClearPermissionsCache();
        #endregion
    }

    public delegate void SessionEventHandler(object sender, SessionEventArgs e);

    [Flags]
    public enum AccessRights
    {
        None = 0x0,

        Create = 0x1,
        Read = 0x2,
        Update = 0x4,
        Delete = 0x8,

        Write = Create | Update | Delete,
        ReadWrite = Create | Read | Update | Delete,

        Everyone = 0x0,
        GroupOnly = 0x10,
        UserOnly = 0x20,

        Aux1 = 0x40,
        Aux2 = 0x80,

        All = Create | Read | Update | Delete | Aux1 | Aux2,

        Nothing = None,
        View = Read,
        ReadOnly = Read,
        Change = Update,
        Option = Aux1
    }

    public enum SystemPermission
    {
        None = 0,
        Users = 10000,
        UserRoles = 10001,
        Templates = 10002,
        PrintTemplates = 10003,
        BusinessObject = 10004,
        DataSource = 10005,
        DataSet = 10006,
        Messenger = 10007,
        DataAccess = 10008,
        SuperUser = 10009
    }

    public delegate void RoleChangedEventHandler(object sender, RoleChangedEventArgs args);
}
