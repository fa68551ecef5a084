/*
 * Database provider choice: MsSql (0, the default) or MySql.
 */
namespace Logistyka.Web
{
    public enum ProviderType
    {
        MsSql,
        MySql
    }
}
