/*
 * Each test builds fresh source and host SQLite files in its own temporary directory and runs the
 * engine through Run with a chosen watermark, run type and test-mode inputs. It then inspects the
 * returned ModelRoot or the watermark saved in the host database. The constructor must point
 * Databases.HostConnectionString at the test's directory before any run, and Dispose clears the
 * connection pools before deleting that directory. Execute both seeds the source and edits it
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Contracts.Databases;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ConnectorAbtracSQL.Tests
{
    /// <summary>
    /// Runs the engine as the host does once its licence check has passed, on a temporary SQLite
    /// source database made from stubs/source-schema.sql, with a temporary host database.
    /// </summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// The upsize_ts values run from 1 to 9 across all tables, so a full run's newest
        /// rowversion is 9, on J2. Contacts and jobs name their client by name, not by number. Beta
        /// plc has no branch, Bob has no e-mail, and J2 names a contact that does not exist.
        /// </summary>
        const string ROWS = @"
INSERT INTO [Client] ([Client Number], [Client Name], Website, [Create Date], upsize_ts) VALUES
    ('C1', 'Acme Ltd', 'acme.example', '2024-03-01 09:30:00', 1),
    ('C2', 'Beta plc', NULL, NULL, 2);
INSERT INTO [Client Branch] (Client, Branch, Address1, Address2, Address3, Address4, Phone, upsize_ts) VALUES
    ('C1', 'Billing Address', 'B1', 'B2', 'B3', 'B4', '0100', 3),
    ('C1', 'Head Office', 'H1', 'H2', 'H3', 'H4', '0200', 4);
INSERT INTO [Client Contact] (ContactID, Client, Name, [First Name], [Second Name], [E-mail], upsize_ts) VALUES
    (1, 'Acme Ltd', 'Ann Smith', 'Ann', 'Smith', 'ann@acme.example', 5),
    (2, 'Acme Ltd', 'Bob Jones', 'Bob', 'Jones', NULL, 6),
    (3, 'Beta plc', 'Cy', 'Cy', NULL, 'cy@beta.example', 7);
INSERT INTO Job ([Job Code], Client, [Job Contact], ProposalNumber, [Fixed Fee Quote?], [Fixed Fee], [Date Created], UPSIZE_TS) VALUES
    ('J1', 'Acme Ltd', 'Ann Smith', 'P-100', 1, 1234.50, '2024-05-06 00:00:00', 8),
    ('J2', 'Beta plc', 'Nobody', NULL, 0, NULL, NULL, 9);";

        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own directory and
        /// databases.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        readonly string _source;

        public EngineTests()
        {
            _source = "Data Source=" + Path.Combine(_dir, "source.db");
            // This is a static, so it is set again for every test to keep host writes inside this
            // test's directory.
            Databases.HostConnectionString = "Data Source=" + Path.Combine(_dir, "host.db");
            // The schema file is read from the working directory; schema and rows run as one
            // command text.
            Execute(_source, File.ReadAllText("source-schema.sql") + ROWS);
        }

        public void Dispose()
        {
            // Pooled connections can keep the SQLite files open, which would stop the directory
            // from being deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there is none.
        /// </summary>
        static object Execute(string connection_string, string sql)
        {
            using (var connection = new SqliteConnection(connection_string))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A null timestamp removes the watermark setting altogether; "0" keeps it at zero. The
        /// logger is null here.
        /// </summary>
        ModelRoot Run(string timestamp = "0", ConnectorRunType run_type = ConnectorRunType.Automatic, List<ConnectorManualModeSetting> inputs = null)
        {
            var config = new AbtracSQLDescriber().GetDefaultConfig().ToList();
            config.Single(c => c.name == "SQL Server Connection String").value = _source;
            var timestamp_config = config.Single(c => c.name == "Last Sync Timestamp");
            if (timestamp == null)
                config.Remove(timestamp_config);
            else
                timestamp_config.value = timestamp;
            var engine = new AbtracSQLConnectorEngine(new ConnectorInfo { configuration = config }, null, run_type, inputs);
            return engine.RunImport();
        }

        static string SavedTimestamp()
        {
            // Null when the engine saved no watermark.
            return (string)Execute(Databases.HostConnectionString, "SELECT value FROM ConnectorConfig WHERE name = 'Last Sync Timestamp'");
        }

        static object Value(ImportEntity entity, string field_name)
        {
            // First throws when the attribute is missing, so an absent field fails here and not as
            // a null comparison.
            return entity.Attributes.First(a => a.Name == field_name).Value;
        }

        [Fact]
        public void FullImportReadsClientsWithTheirBillingBranch()
        {
            var companies = Run().Companies.ToDictionary(c => c.Name);

            Assert.Equal(2, companies.Count);
            var acme = companies["Acme Ltd"];
            Assert.Equal(new object[] { "B1", "B2", "B3", "B4" }, Enumerable.Range(1, 4).Select(i => Value(acme, "Billing Address " + i)));
            Assert.Equal("0100", Value(acme, "Phone"));
            Assert.Equal("acme.example", Value(acme, "Website"));
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), Value(acme, "Create Date"));
            Assert.Equal("C1", acme.IdentifiedBy.Value);
            // Beta plc has no branch row, so the attribute exists but holds null.
            Assert.Null(Value(companies["Beta plc"], "Billing Address 1"));
        }

        [Fact]
        public void FullImportLinksContactsToTheirCompany()
        {
            var model = Run();

            var contacts = model.Contacts.ToDictionary(c => c.FirstName);
            // Only Ann and Bob are expected; the third row, Cy, must not appear.
            Assert.Equal(new[] { "Ann", "Bob" }, contacts.Keys.OrderBy(n => n));
            Assert.Equal("ann@acme.example", contacts["Ann"].Email);
            // Bob's NULL e-mail comes through as "Unavailable".
            Assert.Equal("Unavailable", contacts["Bob"].Email);
            Assert.Equal("1", contacts["Ann"].IdentifiedBy.Value);
            var acme = model.Companies.Single(c => c.Name == "Acme Ltd");
            // The order is compared too: Ann, then Bob, as in the rows.
            Assert.Equal(new[] { contacts["Ann"], contacts["Bob"] }, acme.StaffContacts);
        }

        [Fact]
        public void FullImportLinksJobsToTheirCompanyAndContact()
        {
            var model = Run();

            var j1 = model.Projects.Single(p => p.Name == "J1");
            // Assert.Same requires the linked attribute to hold the very Company object in the
            // model.
            Assert.Same(model.Companies.Single(c => c.Name == "Acme Ltd"), Value(j1, "Company"));
            Assert.Same(model.Contacts.Single(c => c.FirstName == "Ann"), Value(j1, "Job Contact"));
            Assert.Equal("P-100", j1.IdentifiedBy.Value);
            // A bit of 1 becomes true, and money becomes the decimal 1234.50m.
            Assert.Equal(true, Value(j1, "Fixed Fee Quote?"));
            Assert.Equal(1234.50m, Value(j1, "Fixed Fee"));
            Assert.Equal(new DateTime(2024, 5, 6), Value(j1, "Date Created"));

            var j2 = model.Projects.Single(p => p.Name == "J2");
            Assert.Same(model.Companies.Single(c => c.Name == "Beta plc"), Value(j2, "Company"));
            // "Nobody" matches no contact, so the link is null.
            Assert.Null(Value(j2, "Job Contact"));
            Assert.Equal("J2", Value(j2, "Job ID"));
        }

        [Fact]
        public void IncrementalImportSavesTheNewestRowversionAndReadsOnlyNewerRows()
        {
            Run();
            string saved = SavedTimestamp();
            // The watermark saved is 9, the highest upsize_ts in the seeded rows.
            Assert.Equal("9", saved);

            // Only J1 now has a rowversion above 9, so a run from "9" reads J1 alone and moves the
            // watermark to 20.
            Execute(_source, "UPDATE Job SET UPSIZE_TS = 20 WHERE [Job Code] = 'J1'");
            var model = Run(saved);

            Assert.Equal(new[] { "J1" }, model.Projects.Select(p => p.Name));
            Assert.Empty(model.Companies);
            Assert.Empty(model.Contacts);
            Assert.Equal("20", SavedTimestamp());

            // A first setup with no watermark setting at all reads every row.
            Assert.Equal(2, Run(timestamp: null).Projects.Count);
        }

        [Fact]
        public void TestModeKeepsOnlyTheNamedJobClientAndContact()
        {
            var inputs = new List<ConnectorManualModeSetting>
            {
                new ConnectorManualModeSetting { Name = "Job Name", Value = "J2" },
                new ConnectorManualModeSetting { Name = "Client Name", Value = "Acme Ltd" },
                new ConnectorManualModeSetting { Name = "Contact Email", Value = "ann@acme.example" }
            };

            // Each entity type is filtered by its own input: J2 belongs to Beta plc, yet only Acme
            // Ltd is kept among the companies.
            var manual = Run("0", ConnectorRunType.Manual, inputs);
            Assert.Equal("J2", manual.Projects.Single().Name);
            Assert.Equal("Acme Ltd", manual.Companies.Single().Name);
            Assert.Equal("Ann", manual.Contacts.Single().FirstName);

            // The same inputs are ignored in an Automatic run, which keeps both rows of each type.
            var automatic = Run("0", ConnectorRunType.Automatic, inputs);
            Assert.Equal((2, 2, 2), (automatic.Projects.Count, automatic.Companies.Count, automatic.Contacts.Count));
        }

        [Fact]
        public void RunWithoutAConnectionStringFails()
        {
            var config = new AbtracSQLDescriber().GetDefaultConfig().Where(c => c.name != "SQL Server Connection String").ToList();
            var engine = new AbtracSQLConnectorEngine(new ConnectorInfo { configuration = config }, null, ConnectorRunType.Automatic);

            // Assert.Throws needs exactly the type Exception, not a subclass, and the message must
            // match word for word.
            Assert.Equal("No connection string defined!", Assert.Throws<Exception>(() => engine.RunImport()).Message);
        }
    }
}
