// A stand-in for the host's SDK: the host's own record of a connector, kept in the host's database.
using Contracts.Data;
using Contracts.Databases;

namespace SynergyServerScripting.Entities
{
    public static class Connector
    {
        /// <summary>
        /// Saves a connector setting into the host's database, in place of a saved value of the same name.
        /// </summary>
        public static void UpdateConnectorConfig(ConnectorConfigInfo config, IDatabase db)
        {
            var command = db.CreateCommand("INSERT INTO ConnectorConfig (name, value) VALUES (?, ?) ON CONFLICT (name) DO UPDATE SET value = excluded.value");
            command.AddParameter(config.name);
            command.AddParameter(config.value);
            command.ExecuteNonQuery();
        }
    }
}
