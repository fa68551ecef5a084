/*
 * Setting group names as string constants whose values equal their member names; for example,
 * Checkout is "Checkout". Being const, they are copied into callers at compile time, so a changed
 * value takes effect there only after those callers are rebuilt.
 */
namespace Logistyka.Web
{
    public static class SettingGroup
    {
        public const string Database = "Database";
        public const string Prefix = "Prefix";
        public const string General = "General";
        public const string Document = "Document";
        public const string Issue = "Issue";
        public const string Valsaza = "Valsaza";
        public const string Rcp = "Rcp";
        public const string MachineCrash = "MachineCrash";
        public const string Enova = "Enova";
        public const string Location = "Location";
        public const string Montage = "Montage";
        public const string Package = "Package";
        public const string Checkout = "Checkout";
        public const string Labor = "Labor";
        public const string Priroren = "Priroren";
        public const string DigitalPrint = "DigitalPrint";
        public const string Task = "Task";
    }
}
