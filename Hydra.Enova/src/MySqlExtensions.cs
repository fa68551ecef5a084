/*
 * Installs a MySQL function BigToInt that returns its BIGINT argument as int, dropping any
 * previous one first so the call can be repeated.
 */
using Soneta.Business.Db;
using Worm.Provider;

namespace Hydra.Enova
{
    public static class MySqlExtensions
    {
        private const string CreateConvertFunctionQuery = @"DROP function IF EXISTS `BigToInt`; CREATE FUNCTION `BigToInt`(n BIGINT) RETURNS int(10) RETURN n;";

        internal static void CreateConvertFunction(DbProvider provider)
        {
            using (var connection = provider.GetConnection())
            using (var command = provider.CreateCommand(connection, CreateConvertFunctionQuery))
                command.ExecuteNonQuery();
        }
    }
}
