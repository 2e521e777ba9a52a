// Does the host's part: shows what the connector describes, then checks its licence before a run.
using System;
using System.Linq;
using Contracts.Data;
using SynergyServerScripting.Connectors;

namespace ConnectorAbtracSQL.Example
{
    /// <summary>
    /// Writes only the caller's message and the exception's own message; stack traces and inner
    /// exceptions are not shown.
    /// </summary>
    class ConsoleLogger : ILogger
    {
        public void LogException(string message, Exception exception)
        {
            Console.WriteLine($"{message}: {exception.Message}");
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            // The same logger goes to both logo reads and to the engine, so anything they log
            // reaches the console.
            var logger = new ConsoleLogger();
            var describer = new AbtracSQLDescriber();

            Console.WriteLine(describer.GetFriendlyName());
            Console.WriteLine($"Download: {describer.GetDownloadLink()}");
            Console.WriteLine("Settings:");
            foreach (var setting in describer.GetDefaultConfig())
                Console.WriteLine($"  {setting.name} = {setting.value} ({setting.description})");
            Console.WriteLine("Default mappings:");
            foreach (var mapping in describer.GetDefaultMappings())
                Console.WriteLine($"  {mapping.EntityType}: {mapping.SourceField} -> {mapping.TargetField} ({mapping.AttributeType})");
            var test_mode = describer.GetTestModeSetup();
            Console.WriteLine($"Test mode supported: {test_mode.IsSupported}");
            foreach (var input in test_mode.Settings)
                Console.WriteLine($"  {input.Name} ({input.Type}.{input.SourceField}): {input.Description}");
            // A null logo prints as 0 bytes instead of throwing.
            Console.WriteLine($"Small logo: {describer.GetLogoSmall(logger)?.Length ?? 0} bytes; large logo: {describer.GetLogoLarge(logger)?.Length ?? 0} bytes");

            // A fresh default list is fetched and copied with ToList, so changing a setting here
            // does not touch the list printed above.
            var config = describer.GetDefaultConfig().ToList();
            if (args.Length > 0)
                config.First(c => c.name == AbtracSQLDescriber.Settings.SQL_CONNECTION_STRING).value = args[0];

            // An Automatic run, so no test-mode inputs are passed and none are asked for.
            var engine = new AbtracSQLConnectorEngine(new ConnectorInfo { configuration = config }, logger, ConnectorRunType.Automatic);

            var licence = engine.GetLicenseDetail();
            // The import runs only when the licence detail needs no licence or the licence server
            // accepts its ID; otherwise the run ends with exit code 1.
            if (licence.RequiresLicense && !LicenseServer.IsLicensed(licence.ConnectorLicenseId))
            {
                Console.Error.WriteLine($"The licence server refused licence {licence.ConnectorLicenseId}; the connector does not run.");
                return 1;
            }

            var model = engine.RunImport();
            Console.WriteLine($"Imported {model.Companies.Count} companies, {model.Contacts.Count} contacts and {model.Projects.Count} projects.");
            return 0;
        }
    }
}
