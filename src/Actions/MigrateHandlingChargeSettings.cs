/*
 * Registers an After action under script number 987 whose Execute performs no work.
 */
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using WeltaZo.Setup.Database.Import;

namespace WeltaZo.Setup.Database.Actions
{
    [AfterScriptAction(987)]
    class MigrateHandlingChargeSettings : IScriptAction
    {
        public void Execute(string connectionString)
        {
        }
    }
}
