/*
 * Checks the describer against what the engine and the tests rely on: the setting names, the
 * test-mode inputs in order, two company mappings, and that both logos equal the PNG files beside
 * the tests while nothing is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Contracts.Data;
using Xunit;

namespace ConnectorAbtracSQL.Tests
{
    public class DescriberTests
    {
        /// <summary>
        /// Keeps only the messages, so a test can assert that nothing was logged.
        /// </summary>
        class RecordingLogger : ILogger
        {
            public readonly List<string> Logged = new List<string>();

            public void LogException(string message, Exception exception)
            {
                Logged.Add(message);
            }
        }

        [Fact]
        public void DescribesTheSettingsTestModeInputsAndMappingsThatTheEngineReads()
        {
            var describer = new AbtracSQLDescriber();

            var setting_names = describer.GetDefaultConfig().Select(c => c.name).ToList();
            Assert.Contains("SQL Server Connection String", setting_names);
            Assert.Contains("Last Sync Timestamp", setting_names);

            var test_mode = describer.GetTestModeSetup();
            Assert.True(test_mode.IsSupported);
            // Assert.Equal on sequences compares order too, so the three inputs must come in
            // exactly this order.
            Assert.Equal(new[] { "Job Name", "Client Name", "Contact Email" }, test_mode.Settings.Select(s => s.Name));

            // Single throws unless exactly one company mapping targets Website, so a duplicate
            // mapping also fails the test.
            var website = describer.GetDefaultMappings().Single(m => m.EntityType == ConnectorMappingEntityType.Company && m.TargetField == "Website");
            Assert.Equal("Website", website.SourceField);
            var client_type = describer.GetDefaultMappings().Single(m => m.EntityType == ConnectorMappingEntityType.Company && m.SourceField == "Client Type");
            Assert.Equal(AttributeType.String, client_type.AttributeType);
        }

        [Fact]
        public void LogosAreTheEmbeddedImages()
        {
            var describer = new AbtracSQLDescriber();
            var logger = new RecordingLogger();

            // The PNG files are read from the working directory, so they must be copied to the
            // test output.
            Assert.Equal(File.ReadAllBytes("LogoSmall.png"), describer.GetLogoSmall(logger));
            Assert.Equal(File.ReadAllBytes("LogoLarge.png"), describer.GetLogoLarge(logger));
            // An empty log shows that neither logo read hit an exception, which would otherwise go
            // to the logger.
            Assert.Empty(logger.Logged);
        }
    }
}
