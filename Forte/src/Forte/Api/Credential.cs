/*
 * Immutable holder for a server, database, user name and password, all fixed when the object is
 * constructed.
 */
namespace Forte.Api;

public sealed class Credential(string server, string database, string hmUser, string hmPassword)
{
    public string HmPassword { get; } = hmPassword;
    public string HmUser { get; } = hmUser;
    public string Database { get; } = database;
    public string Server { get; } = server;
}
