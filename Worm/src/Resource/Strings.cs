/*
 * Texts of the library's messages (Polish). Texts with {0}/{1} are format strings: the callers
 * pass the database, table or field names, or a number.
 */
namespace Worm.Resource
{
    /// <summary>
    /// Each member is an expression-bodied property returning a constant literal, so reading it
    /// never fails and no culture or resource lookup takes place; the texts stay in Polish whatever
    /// the current culture.
    /// </summary>
    public static class Strings
    {
        // Connection and database
        public static string ConnectParamsInvalid => "Nieprawidłowe parametry połączenia z bazą danych.";
        /// <summary>
        /// Has no placeholder, so it can be shown as is; string.Format on it would ignore any
        /// arguments.
        /// </summary>
        public static string ConnotOpenDbConnection => "Nie można otworzyć połączenia z bazą danych.";
        /// <summary>
        /// This text and the next three take one argument, the database name, which lands between
        /// the quotes; string.Format called with no arguments throws FormatException.
        /// </summary>
        public static string DatabaseAlreadyExist => "Baza danych '{0}' już istnieje.";
        public static string DatabaseCreated => "Utworzono bazę danych '{0}'.";
        public static string DatabaseDoesntExist => "Baza danych '{0}' nie istnieje.";
        public static string DatabaseDropped => "Usunięto bazę danych '{0}'.";
        public static string DatabaseSchemaCreated => "Utworzono schemat w bazie danych '{0}'.";
        public static string TypeIsNotSupported => "Typ '{0}' nie jest obsługiwany.";

        // Tables and fields
        public static string TableAlreadyExist => "Tabela '{0}' już istnieje.";
        public static string TableCreated => "Utworzono tabelę '{0}'.";
        public static string TableDoesntExist => "Tabela '{0}' nie istnieje.";
        public static string TableDropped => "Usunięto tabelę '{0}'.";
        public static string TableIsReadOnly => "Tabela '{0}' jest tylko do odczytu.";
        /// <summary>
        /// Needs two arguments, {0} the old name and {1} the new one; with only one, string.Format
        /// throws FormatException.
        /// </summary>
        public static string TableRenamed => "Zmieniono nazwę tabeli '{0}' na '{1}'.";
        public static string TableSchemaHasChanged => "Zmieniono schemat tabeli '{0}'.";
        /// <summary>
        /// These three put the field name first and the table name second, so the arguments must
        /// follow that order.
        /// </summary>
        public static string TableFieldAdding => "Dodawanie pola '{0}' do tabeli '{1}'.";
        public static string TableFieldRemoving => "Usuwanie pola '{0}' z tabeli '{1}'.";
        public static string TableFieldUpdating => "Zmiana pola '{0}' w tabeli '{1}'.";
        /// <summary>
        /// Same two-argument pattern as the table rename: old field name, then new.
        /// </summary>
        public static string FieldRenamed => "Zmieniono nazwę pola '{0}' na '{1}'.";
        public static string FieldIsRequired => "Pole '{0}' jest wymagane.";

        // Settings
        public static string KeyConnotBeEmpty => "Klucz nie może być pusty.";

        // Users, roles and sessions
        public static string ConnotDeleteSystemUser => "Nie można usunąć użytkownika systemowego.";
        /// <summary>
        /// The remaining user, role and session texts have no placeholders and are used verbatim.
        /// </summary>
        public static string LoginNameConnotBeEmpty => "Login nie może być pusty.";
        public static string MustBeAtLeastOneSystemUser => "Musi istnieć co najmniej jeden użytkownik systemowy.";
        public static string MustBeSetRoleOrUser => "Należy wskazać rolę lub użytkownika.";
        public static string NameConnotBeEmpty => "Nazwa nie może być pusta.";
        /// <summary>
        /// Here {0} is a count of characters, so the minimum length is passed as a number, not a
        /// name.
        /// </summary>
        public static string PasswordLenghtMustBeAtLeast => "Hasło musi mieć co najmniej {0} znaków.";
        /// <summary>
        /// Counterpart of the minimum-length text, taking the maximum length as {0}.
        /// </summary>
        public static string PasswordLenghtMustBeNoMoreThen => "Hasło może mieć najwyżej {0} znaków.";
        public static string PasswordRequiredForNewLoginName => "Po zmianie loginu należy podać hasło.";
        public static string PasswordRequiredDigits => "Hasło musi zawierać cyfrę.";
        public static string PasswordRequiredLetters => "Hasło musi zawierać literę.";
        public static string PasswordRequiredMultiCaseLeters => "Hasło musi zawierać małe i wielkie litery.";
        public static string PasswordRequiredSpecial => "Hasło musi zawierać znak specjalny.";
        public static string RoleIsNotValid => "Nieprawidłowa rola.";
        public static string SessionLimitExceeded => "Przekroczono limit jednoczesnych sesji.";
        public static string SystemRoleCanNotBeDeleted => "Nie można usunąć roli systemowej.";
        public static string UserAlreadyBelongedToRole => "Użytkownik już należy do tej roli.";
        public static string UserDoNotBelongedToRole => "Użytkownik nie należy do tej roli.";
        public static string UserIsNotValid => "Nieprawidłowy użytkownik.";
        public static string UserRoleDoesntExists => "Przypisanie użytkownika do roli nie istnieje.";
        public static string UserWithThisNameAlreadyExists => "Użytkownik o tej nazwie już istnieje.";
        public static string WrongLoginOrPassword => "Nieprawidłowy login lub hasło.";

        // Features and dictionaries
        public static string DictionaryIsNotValid => "Nieprawidłowy słownik.";
        /// <summary>
        /// No placeholders in this group either, so the definition or shortcut in question is not
        /// named in the message.
        /// </summary>
        public static string FeatureDefinitionIsNotValid => "Nieprawidłowa definicja cechy.";
        public static string FeatureDefinitionWithThisShortcutAlreadyExists => "Definicja cechy o tym skrócie już istnieje.";
        public static string ShortcutConnotBeEmpty => "Skrót nie może być pusty.";
    }
}
