/*
 * Reads clients with their billing branch, client contacts and jobs from an SQL Server database,
 * and turns them into an import model of companies, contacts and projects. MyExtractData takes the
 * connection string and the last sync timestamp from the connector configuration, then calls
 * CreateCompanies, CreateContacts and CreateProjects in that order. The order matters because
 * contacts find their company through _companies, and projects find both their company and their
 * contact through _companies and _contacts. Each step reads only rows whose byte-array timestamp
 * is newer than the last sync and reports the largest one it saw. OnAfterImport stores that
 * maximum back into the configuration so the next run picks up from there.
 */
using Contracts.Data;
using Contracts.Data.ImportModel;
using Contracts.Databases;
using SynergyServerScripting.Connectors;
using SynergyServerScripting.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Attribute = Contracts.Data.ImportModel.Attribute;

namespace ConnectorAbtracSQL
{
    /// <summary>
    /// Connector engine whose state is kept across one run: MyExtractData fills the company,
    /// contact and timestamp fields, and OnAfterImport and the project step read them afterwards.
    /// </summary>
    public class AbtracSQLConnectorEngine : BaseConnectorEngine
    {
        //These record the companies and contacts imported, so their attributes can be linked to projects as also as provide the back-linking relationships.
        Dictionary<string, Company> _companies;
        /// <summary>
        /// Keyed by the ContactID column so that project rows, which carry a ContactID from their
        /// join, can find the contact built for it.
        /// </summary>
        Dictionary<int, Contact> _contacts;

        public AbtracSQLConnectorEngine(ConnectorInfo connector_instance, ILogger logger, 
            ConnectorRunType connector_run_type, List<ConnectorManualModeSetting> manual_mode_settings = null,
            List<ConnectorMappingExclusion> mapping_exclusions = null)
            : base(connector_instance, logger, connector_run_type, manual_mode_settings, mapping_exclusions)
        {
        }

        protected override int EngineRevision
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// Runs after the import. It persists the timestamp found by the last MyExtractData call.
        /// </summary>
        public override void OnAfterImport()
        {
            //Write back the timestamp
            var last_sync_timestamp_config = _connector_instance.configuration.FirstOrDefault(x => x.name == "Last Sync Timestamp");

            // With no "Last Sync Timestamp" entry, nothing is written, and every run keeps reading
            // from the start.
            if (last_sync_timestamp_config == null)

                return;

            // Each creator starts its maximum at the previous sync value, so a run that finds no
            // newer rows writes the same value back instead of zero.
            last_sync_timestamp_config.value = _max_timestamp.ToString();

            // The write goes through a fresh database handle and is only kept once CommitChanges
            // runs.
            using (var db = Databases.Create(true))
            {
                Connector.UpdateConnectorConfig(last_sync_timestamp_config, db);
                db.CommitChanges();
            }
        }

        //Keeps track of the largest ABtrac timestamp seen during import so that it can be written back so the next sync can be incremental.
        private long _max_timestamp;

        //Keeps track of the import model to be sent to Synergy.
        private ModelRoot _import_model;

        /// <summary>
        /// Builds a new ModelRoot on every call, so results from an earlier extraction are not
        /// carried over.
        /// </summary>
        public override ModelRoot MyExtractData()
        {
            _import_model = new ModelRoot();

            //Get the connection string from the config
            var conn_config = _connector_instance.configuration.FirstOrDefault(x => x.name == "SQL Server Connection String");

            // Only the connection string is required; a missing timestamp setting just means a
            // full read.
            if (conn_config == null)
                throw new Exception("No connection string defined!");

            var timestamp_config = _connector_instance.configuration.FirstOrDefault(x => x.name == "Last Sync Timestamp");

            using (var db = Databases.CreateManual(conn_config.value))
            {
                long last_sync_timestamp;

                // A missing or unparsable value falls back to 0, so the queries take every row
                // whose timestamp is above zero.
                if (long.TryParse(timestamp_config?.value, out last_sync_timestamp) == false)
                    last_sync_timestamp = 0;

                long max_company_ts;
                // Must run before CreateContacts and CreateProjects, which look companies up in
                // _companies by client name.
                _companies = CreateCompanies(last_sync_timestamp, db, out max_company_ts);

                //Put them into the mode; at the moment Synergy doesn't call the Model passed in to MyExtractData
                if (_companies != null)
                {
                    foreach (var c in _companies.Values)
                    {
                        _import_model.Companies.Add(c);
                    }
                }

                long max_contact_ts;
                // Must run before CreateProjects, which resolves job contacts through _contacts by
                // ContactID.
                _contacts = CreateContacts(last_sync_timestamp, db, out max_contact_ts);

                //Put them into the mode; at the moment Synergy doesn't call the Model passed in to MyExtractData
                if (_contacts != null)
                {
                    foreach (var c in _contacts.Values)
                    {
                        _import_model.Contacts.Add(c);
                    }
                }

                long max_proj_ts;
                foreach (var j in CreateProjects(last_sync_timestamp, db, out max_proj_ts))
                {
                    _import_model.Projects.Add(j);
                }

                // The new sync point is the largest of the three maxima. For example, with a last
                // sync of 100 and maxima of 150, 100 and 120, the stored value becomes 150.
                _max_timestamp = Math.Max(max_company_ts, max_contact_ts);
                _max_timestamp = Math.Max(_max_timestamp, max_proj_ts);
            }

            return _import_model;
        }

        /// <summary>
        /// Applies only to manual runs. Each entity is marked as included when its name or email
        /// exactly matches the matching test-mode setting, using a case-sensitive comparison.
        /// </summary>
        protected override void ApplyTestModeFiltering(ModelRoot import_model)
        {
            if (_connector_run_type != ConnectorRunType.Manual)
                return;

            string company_name_filter = GetTestModeSetting("Client Name");
            string contact_email_filter = GetTestModeSetting("Contact Email");
            string project_name_filter = GetTestModeSetting("Job Name");

            MarkFilterEntityIncluded(import_model.Companies, c => c.Name == company_name_filter);
            MarkFilterEntityIncluded(import_model.Contacts, c => c.Email == contact_email_filter);
            MarkFilterEntityIncluded(import_model.Projects, p => p.Name == project_name_filter);
        }

        /// <summary>
        /// Turns a timestamp byte array into a number by writing each byte as two hex digits and
        /// parsing the result as hexadecimal. For example, bytes 00 00 00 00 00 00 07 D1 give
        /// "00000000000007d1", which is 2001. A null or empty array counts as 0.
        /// </summary>
        private long TSToLong(byte[] timestamp)
        {
            if (timestamp == null)
                return 0;

            if (timestamp.Length == 0)
                return 0;

            var builder = new StringBuilder(timestamp.Length * 2);

            foreach (byte b in timestamp)
            {
                builder.AppendFormat("{0:x2}", b);
            }

            string str = builder.ToString();

            if (str.StartsWith("0x"))
                str = str.Substring(2);

            if (string.IsNullOrWhiteSpace(str))
                return 0;

            return long.Parse(str, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reads each client changed since the timestamp together with its "Billing Address"
        /// branch. It returns the companies keyed by client name and reports the largest timestamp
        /// seen on either the client or the branch.
        /// </summary>
        private Dictionary<string, Company> CreateCompanies(long timestamp, IDatabase db, out long max_timestamp)
        {
            max_timestamp = timestamp;

            var result = new Dictionary<string, Company>();

            // The LEFT JOIN keeps clients that have no matching branch. The WHERE clause takes a
            // row when either the client or the branch changed, so editing only a branch still
            // re-imports its client.
            const string SQL = @"
SELECT *, c.upsize_ts as CTS, b.upsize_ts as BTS
FROM [Client] c
LEFT JOIN [Client Branch] b on b.Client = c.[Client Number] and b.Branch LIKE ?
WHERE (c.upsize_ts > ? or b.upsize_ts > ?)";

            var query = db.CreateCommand(SQL);
            // Parameters are positional and must follow the order of the ? markers: first the
            // branch pattern, then the client timestamp, then the branch timestamp.
            query.AddParameter("Billing Address");
            query.AddParameter(timestamp);
            query.AddParameter(timestamp);

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var c = new Company();
                    c.Name = reader.GetString("Client Name");

                    // The client timestamp is cast directly because every row comes from a client.
                    // The branch one uses "as" because the left join yields DBNull when there is
                    // no branch, and TSToLong maps null to 0.
                    long clientTimestamp = TSToLong((byte[])reader.GetValue("CTS"));
                    long branchTimestamp = TSToLong(reader.GetValue("BTS") as byte[]);

                    long thisTimestamp = Math.Max(clientTimestamp, branchTimestamp);
                    max_timestamp = Math.Max(max_timestamp, thisTimestamp);

                    c.Attributes = AttributeList.Create(
                        CreateAttrib("Client Number", reader.GetString("Client Number")),
                        CreateNullableStringAttrib("Client Abbreviation", "Client Abbreviation", reader),
                        CreateNullableStringAttrib("Website", "Website", reader),
                        CreateNullableStringAttrib("Comment", "Comment", reader),
                        CreateNullableAttrib("Create Date", "Create Date", reader),
                        CreateNullableStringAttrib("Client Type", "Client Type", reader),
                        CreateNullableStringAttrib("Bill Recipient", "InvDefault Bill Recipient", reader),
                        CreateNullableStringAttrib("Address 1", "InvDefault Address1", reader),
                        CreateNullableStringAttrib("Address 2", "InvDefault Address2", reader),
                        CreateNullableStringAttrib("Address 3", "InvDefault Address3", reader),
                        CreateNullableStringAttrib("Address 4", "InvDefault Address4", reader),
                        CreateNullableStringAttrib("Phone", "Phone", reader),
                        CreateNullableStringAttrib("Fax", "Fax", reader),   
                        CreateNullableStringAttrib("Billing Address 1", "Address1", reader),
                        CreateNullableStringAttrib("Billing Address 2", "Address2", reader),
                        CreateNullableStringAttrib("Billing Address 3", "Address3", reader),
                        CreateNullableStringAttrib("Billing Address 4", "Address4", reader),
                        CreateNullableStringAttrib("Postal Address 1", "Post1", reader),
                        CreateNullableStringAttrib("Postal Address 2", "Post2", reader),
                        CreateNullableStringAttrib("Postal Address 3", "Post3", reader),
                        CreateNullableStringAttrib("Postal Address 4", "Post4", reader)
                        );

                    // The company's identity is the mapped "Client Number" attribute, not its
                    // name.
                    c.IdentifyByAttribute(ResolveMappedAttrib(c, "Client Number"));

                    // Keyed by name. If two rows share a client name, for example because several
                    // branches match, the later row replaces the earlier one.
                    result[c.Name] = c;
                }
            }

            return result;
        }

        /// <summary>
        /// Produces an attribute holding the column's string value, or null when the column is
        /// DBNull. The column is expected to be present in the result.
        /// </summary>
        private Attribute CreateNullableStringAttrib(string field_name, string column_name, IDBReader reader)
        {
            string s = null;

            if (reader.IsDBNull(column_name) == false)
                s = reader.GetString(column_name);

            return CreateAttrib(field_name, s);
        }

        /// <summary>
        /// Unlike the string variant, this one also accepts a column that is missing from the
        /// result: a negative GetColumn result gives a null-valued attribute instead of a read
        /// error.
        /// </summary>
        private Attribute CreateNullableAttrib(string field_name, string column_name, IDBReader reader)
        {
            object value = null;
            if (reader.GetColumn(column_name) >= 0 && reader.IsDBNull(column_name) == false)
                value = reader.GetValue(column_name);

            return CreateAttrib(field_name, value);
        }

        /// <summary>
        /// Reads contacts changed since the timestamp, attaches each one to its company when that
        /// company was loaded in this run, and returns them keyed by ContactID. It sets _contacts
        /// directly as well as returning it.
        /// </summary>
        private Dictionary<int, Contact> CreateContacts(long timestamp, IDatabase db, out long max_timestamp)
        {
            max_timestamp = timestamp;

            _contacts = new Dictionary<int, Contact>();

            const string SQL = "SELECT * FROM [Client Contact] WHERE upsize_ts > ?";

            var query = db.CreateCommand(SQL);
            query.AddParameter(timestamp);

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var c = new Contact();

                    // The timestamp is counted before the name check below, so skipped rows still
                    // move the sync point forward.
                    long thisTimestamp = TSToLong((byte[])reader.GetValue("upsize_ts"));
                    max_timestamp = Math.Max(max_timestamp, thisTimestamp);

                    string client = reader.GetNullableString("Client");

                    // Contacts without both a first and a second name are left out of the model
                    // entirely.
                    if (reader.IsDBNull("First Name") || reader.IsDBNull("Second Name"))
                        continue;

                    c.FirstName = reader.GetString("First Name");
                    c.LastName = reader.GetString("Second Name");
                    // A missing email is stored as the text "Unavailable", so the Contact Email
                    // test filter can only match that text for such contacts.
                    c.Email = reader.IsDBNull("E-mail") ? "Unavailable" : reader.GetString("E-mail");
                    c.Attributes = AttributeList.Create(
                        CreateAttrib("Contact ID", reader.GetInt32("ContactID").ToString()),
                        CreateNullableAttrib("Phone", "Phone", reader), CreateNullableAttrib("Mobile", "Mobile", reader),
                        CreateNullableAttrib("Role", "Role", reader), CreateNullableAttrib("Fax", "Fax", reader),
                        CreateNullableAttrib("Comment", "Comment", reader),
                        CreateNullableAttrib("Ext", "Ext", reader), CreateNullableAttrib("Title", "Title", reader));

                    c.IdentifyByAttribute(ResolveMappedAttrib(c, "Contact ID"));

                    // Only companies changed since the last sync are in _companies. A contact is
                    // therefore attached only when its client was also read in this run.
                    if (string.IsNullOrWhiteSpace(client) == false && _companies.ContainsKey(client))
                    {
                        _companies[client].StaffContacts.Add(c);
                    }

                    // A repeated ContactID replaces the earlier entry.
                    _contacts[reader.GetInt32("ContactID")] = c; //We also need to be able to link up the projects to the right contact
                }
            }

            return _contacts;
        }

        /// <summary>
        /// Creat the projects with their attributes.
        /// </summary>
        private IEnumerable<Project> CreateProjects(long timestamp, IDatabase db, out long max_timestamp)
        {
            // Jobs have no companion table in their WHERE clause, so only the job's own timestamp
            // decides whether it is read.
            max_timestamp = timestamp;

#region SQL
            // The contact is matched by comparing the contact name with the job's contact text
            // using LIKE. Several matching contacts produce several rows for one job, and no match
            // leaves ContactID as DBNull.
            const string SQL = @"
SELECT j.*, cc.ContactID 
FROM Job j
LEFT JOIN [Client Contact] cc on cc.Name LIKE j.[Job Contact]
WHERE j.UPSIZE_TS > ?";
#endregion
            var query = db.CreateCommand(SQL);
            query.AddParameter(timestamp);

            var result = new List<Project>();

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var project = new Project();
                    long thisTimestamp = TSToLong((byte[])reader.GetValue("upsize_ts"));
                    max_timestamp = Math.Max(max_timestamp, thisTimestamp);

                    project.Name = reader.GetString("Job Code");

                    string client_name = reader.GetString("Client");
                    ImportEntity company = null;

                    // Company links resolve only for clients present in _companies, meaning those
                    // read in this run. Otherwise the "Company" attribute holds null.
                    if (!string.IsNullOrWhiteSpace(client_name) && _companies.ContainsKey(client_name))
                        company = _companies[client_name];

                    var contact_id_obj = reader.GetValue("ContactID");
                    ImportEntity contact = null;

                    // Both checks come before the int cast, because the left join can yield DBNull
                    // for ContactID.
                    if (contact_id_obj != null && contact_id_obj != DBNull.Value && _contacts.ContainsKey((int)contact_id_obj))
                        contact = _contacts[(int)contact_id_obj];

                    string proposal_number = "";

                    const string proposal_number_field = "ProposalNumber";

                    // The column may not exist in the result, so its presence is checked. When it
                    // is absent or null, the Job Code is used instead. For example, job "J100"
                    // with no proposal number gets the Job ID "J100".
                    if (reader.GetColumn(proposal_number_field) >= 0 && reader.IsDBNull(proposal_number_field) == false)
                    {
                        proposal_number = reader.GetString(proposal_number_field);
                    }
                    else
                        proposal_number = project.Name;

                    project.Description = reader.GetNullableString("Description");
                    // "Company" and "Job Contact" carry the imported entities themselves rather
                    // than text, which links each project to the records built earlier in this
                    // run.
                    project.Attributes = AttributeList.Create(
                        CreateAttrib("Job ID", proposal_number),
                        CreateAttrib("Company", company), CreateAttrib("Job Contact", contact),
                        CreateNullableAttrib("Comment", "Comment", reader),
                        CreateNullableAttrib("Fixed Fee Quote?", "Fixed Fee Quote?", reader),
                        CreateNullableAttrib("Fixed Fee", "Fixed Fee", reader),
                        CreateNullableAttrib("Fixed Fee Description", "Fixed Fee Description", reader),
                        CreateNullableAttrib("Job Owner", "Job Owner", reader),
                        CreateNullableAttrib("Date Created", "Date Created", reader),
                        CreateNullableAttrib("Billable job?", "Billable Job?", reader),
                        CreateNullableAttrib("Job Category", "Job Category", reader),
                        CreateNullableAttrib("Job Type", "Job Type", reader),
                        CreateNullableAttrib("Job Status", "Job Status", reader),
                        CreateNullableAttrib("Bill Recipient", "Bill Recipient", reader),
                        CreateNullableAttrib("Bill Recipient Role", "Recipient Role", reader),
                        CreateNullableAttrib("User Defined 1", "User Defined 1", reader),
                        CreateNullableAttrib("User Defined 2", "User Defined 2", reader),
                        CreateNullableAttrib("User Defined 3", "User Defined 3", reader),
                        CreateNullableAttrib("User Defined 4", "User Defined 4", reader),
                        CreateNullableAttrib("User Defined 5", "User Defined 5", reader),
                        CreateNullableAttrib("User Defined 6", "User Defined 6", reader),
                        CreateNullableAttrib("User Defined 7", "User Defined 7", reader),
                        CreateNullableAttrib("User Defined 8", "User Defined 8", reader),
                        CreateNullableAttrib("User Defined 9", "User Defined 9", reader),
                        CreateNullableAttrib("User Defined 10", "User Defined 10", reader),
                        CreateNullableAttrib("User Defined 11", "User Defined 11", reader),
                        CreateNullableAttrib("User Defined 12", "User Defined 12", reader),
                        CreateNullableAttrib("Proposal Number", proposal_number_field, reader),
                        CreateNullableAttrib("Billing Address 1", "Billing Address1", reader),
                        CreateNullableAttrib("Billing Address 2", "Billing Address2", reader),
                        CreateNullableAttrib("Billing Address 3", "Billing Address3", reader),
                        CreateNullableAttrib("Billing Address 4", "Billing Address4", reader));

                    // The project's identity is the mapped "Job ID" attribute, which is the
                    // proposal number or the job code.
                    project.IdentifyByAttribute(ResolveMappedAttrib(project, "Job ID"));
                    result.Add(project);
                }
            }

            return result;
        }

        public override ConnectorLicenseDetail GetLicenseDetail()
        {
            // Declares a fixed licence id for this connector and marks it as requiring a licence.
            ConnectorLicenseDetail detail = new ConnectorLicenseDetail() { ConnectorLicenseId = Guid.Parse("7BA5D3C5-E5E7-424A-A80D-039E0C0C52E7"), RequiresLicense = true };

            return detail;
        }
    }

    public static class ReaderHelper
    {
         /// <summary>
         /// Extension that returns null for a DBNull column and the column's string otherwise, so
         /// callers avoid a separate IsDBNull check.
         /// </summary>
         public static string GetNullableString(this IDBReader reader, string column)
         {
            if( reader.IsDBNull(column) )
               return null;
            else
               return reader.GetString(column);
         }
    }
}
