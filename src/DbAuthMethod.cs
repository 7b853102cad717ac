/*
 * Lists the ways of authenticating to the database server.
 */
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database
{
    public enum DbAuthMethod
    {
        WindowsAuthentication,
        SqlAuthentication,
        ActiveDirectoryPassword,
        ActiveDirectoryIntegrated
    }
}
