/*
 * Describes a data connector to its host: a display name, the settings the user can edit with
 * their starting values, the default pairing of source fields to project, contact and company
 * attributes, two embedded logos, and the fields offered in test mode. Each method is an override
 * on a generic base describer tied to AbtracSQLConnectorEngine. Each returns either a literal or a
 * newly built object, and no state is kept between calls. The nested Settings and SourceFields
 * classes hold the string keys. GetDefaultConfig reads the Settings constants directly, while
 * GetDefaultMappings repeats the SourceFields text as literals, so a change to one of those
 * strings must be made in both places.
 */
namespace ConnectorAbtracSQL
{
    using Contracts.Data;
    using System;
    using System.Collections.Generic;
    using SynergyServerScripting.Connectors;

    /// <summary>
    /// Describer for the Abtrac SQL connector
    /// This class describes for the software the capabilities of the AbtracSQLConnectorEngine.
    /// You should gear a few things at the variables in here:
    /// 1. List<ConnectorConfigInfo> GetDefaultConfig() - This defines the settings the user will see
    /// 2. List<ConnectorDefaultMapping> GetDefaultMappings() - This defines the default mappings what will be used when the user runs their mappings for the first time
    /// 3. ConnectorManualModeSetup GetTestModeSetup() - this is the variables a user will see when running it in test mode so they can simulate any queries in a safe environment
    /// </summary>
    public class AbtracSQLDescriber : BaseConnectorDescriber<AbtracSQLConnectorEngine>
    {


        /// <summary>
        /// Returns a fixed literal with no lookup or formatting, so the same text comes back on
        /// every call.
        /// </summary>
        public override string GetFriendlyName()
        {
            return "Abtrac Connector - Local installation";
        }

        /// <summary>
        /// This is the list of settings. The user can change these while they're in the app after it's been installed.
        /// </summary>
        /// <returns>List of settings</returns>
        public override IList<ConnectorConfigInfo> GetDefaultConfig()
        {
            // Builds a new list on every call, so a caller that edits the returned entries does
            // not change what later calls return. There are two entries, the connection string and
            // the last-sync timestamp. Both are typed String, and the timestamp's starting value
            // is the text "0" rather than a number.
            return new List<ConnectorConfigInfo>{
                new ConnectorConfigInfo    {
                    // The name comes from the Settings constant rather than a literal, so it is
                    // the same string any other code reaches through
                    // Settings.SQL_CONNECTION_STRING. The starting value is a placeholder in
                    // standard SQL Server connection-string form. Trusted_Connection=True selects
                    // Windows authentication, so no user name or password appears in it.
                    name = Settings.SQL_CONNECTION_STRING,
                    value = "Server=YourSQLServer;Database=YourAbtracDatabase;Trusted_Connection=True;",
                    type = ConnectorConfigInfoType.String,
                    description = "The connection string for your Abtrac database. Eg. Server=YourSQLServer;Database=YourAbtracDatabase;Trusted_Connection=True;"
                },
                new ConnectorConfigInfo    {
                    name = Settings.TIMESTAMP,
                    value = "0",
                    type = ConnectorConfigInfoType.String,
                    description = "The last synchronisation timestamp."
                },

            };
        }

        /// <summary>
        /// List of data mappings with the source field.
        /// </summary>
        public override IList<ConnectorDefaultMapping> GetDefaultMappings()
        {
            // Each entry gives an entity type, two strings and an attribute type. The first string
            // is the same text as a SourceFields constant. The second can differ: "Ext" against
            // "Extension", "Client Number" against "Client ID", "Job Status" against "Status".
            // "Comment", "Phone", "Fax", "Bill Recipient" and the billing-address lines appear
            // under more than one entity type, so the string alone does not tell which entity an
            // entry belongs to. Most entries are String. Dates use Date, yes/no flags use YesNo,
            // Fixed Fee uses Real, and the job's company and contact use Company and Contact.
            return new List<ConnectorDefaultMapping>{
                // Project mappings
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Job ID",   "Job ID",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Job Status", "Status",         AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Job Type", "Type",             AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Company", "Company",           AttributeType.Company),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Job Contact", "Contact",           AttributeType.Contact),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Proposal Number", "Proposal Number",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Job Owner", "Owner",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Date Created", "Date created",           AttributeType.Date),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Billable job?", "Billable?",           AttributeType.YesNo),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Job Category", "Category",           AttributeType.String),


                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 1", "User Defined 1",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 2", "User Defined 2",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 3", "User Defined 3",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 4", "User Defined 4",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 5", "User Defined 5",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 6", "User Defined 6",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 7", "User Defined 7",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 8", "User Defined 8",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "User Defined 9", "User Defined 9",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Bill Recipient", "Bill Recipient",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Bill Recipient Role", "Bill Recipient Role",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Billing Address 1", "Billing Address 1",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Billing Address 2", "Billing Address 2",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Billing Address 3", "Billing Address 3",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Billing Address 4", "Billing Address 4",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Fixed Fee Quote?", "Fixed Fee Quote?",           AttributeType.YesNo),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Fixed Fee", "Fixed Fee",           AttributeType.Real),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Fixed Fee Description", "Fixed Fee Description",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Comment", "Comment",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact ID", "Contact ID",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Title", "Title",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Role", "Role",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Phone", "Phone",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Ext", "Extension",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Mobile", "Mobile",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Fax", "Fax",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Comment", "Comment",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Client Number", "Client ID",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Client Abbreviation", "Abbreviation",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Website", "Website",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Comment", "Comment",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Create Date", "Date created",           AttributeType.Date),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Client Type", "Client Type",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Address 1", "Address 1",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Address 2", "Address 2",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Address 3", "Address 3",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Address 4", "Address 4",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Bill Recipient", "Bill Recipient",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Billing Address 1", "Billing Address 1",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Billing Address 2", "Billing Address 2",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Billing Address 3", "Billing Address 3",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Billing Address 4", "Billing Address 4",           AttributeType.String),

                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Postal Address 1", "Postal Address 1",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Postal Address 2", "Postal Address 2",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Postal Address 3", "Postal Address 3",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Postal Address 4", "Postal Address 4",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Phone", "Phone",           AttributeType.String),
                new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Fax", "Fax",           AttributeType.String)
            };
        }

        /// <summary>
        /// Manifest resource names are the assembly's default namespace followed by the file name.
        /// If either part changes, GetManifestResourceStream finds no resource, because it returns
        /// null instead of throwing when the name is unknown.
        /// </summary>
        private const string SMALL_LOGO = "ConnectorAbtracSQL.LogoSmall.png";
        private const string LARGE_LOGO = "ConnectorAbtracSQL.LogoLarge.png";

        /// <summary>
        /// Returns a fixed web address. Nothing in it is built from the user's settings.
        /// </summary>
        public override string GetDownloadLink()
        {
            return "http://www.connector-vendor.example/downloads/connectors#abtracsql";
        }

        // Gets the small logo using Reflection
        public override byte[] GetLogoSmall(ILogger logger)
        {

            // Any exception raised while loading or converting the embedded image is caught here.
            // The method then returns null instead of throwing, so callers must allow for a
            // missing logo.
            try
            {
                // GetExecutingAssembly is this connector's own assembly, so the image has to be
                // embedded in this project rather than in the host. The stream is handed directly
                // to the base class helper, which turns it into bytes.
                return BaseConnectorDescriber<AbtracSQLConnectorEngine>.GetResourceImageBytes(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(SMALL_LOGO));
            }
            catch (Exception e)
            {
                // The resource name is passed along with the exception, so the log shows which
                // image failed to load.
                logger.LogException(SMALL_LOGO, e);
            }
            // Reached only after an exception has been caught and logged. A null result here means
            // no small logo is available.
            return null;
        }

        // Gets the large logo using Reflection
        public override byte[] GetLogoLarge(ILogger logger)
        {
            // Follows the same steps as GetLogoSmall. The only difference is the LARGE_LOGO
            // resource name, so a failure with one logo leaves the other unaffected.
            try
            {
                return BaseConnectorDescriber<AbtracSQLConnectorEngine>.GetResourceImageBytes(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(LARGE_LOGO));
            }
            catch (Exception e)
            {
                // Logs with LARGE_LOGO so that a failure can be told apart from a small-logo
                // failure.
                logger.LogException(LARGE_LOGO, e);
            }
            // Reached only after a caught exception. Callers get null rather than an empty array.
            return null;
        }

        /// <summary>
        /// These are public constants, so other classes can refer to the same test-mode setting
        /// names instead of retyping the text.
        /// </summary>
        public const string MANUAL_JOB_NAME = "Job Name";
        public const string MANUAL_CLIENT_NAME = "Client Name";
        public const string MANUAL_CONTACT_EMAIL = "Contact Email";


        /// <summary>
        /// This is where you set the parameters that will be accessible to the user in test mode.
        /// You can set a couple of types - entity type (company, project, contact), and then the
        /// name of the setting. The name will need to match in the engine.cs when it's trying to retrieve the parameter.
        /// </summary>
        public override ConnectorManualModeSetup GetTestModeSetup()
        {
            // IsSupported is true and exactly three settings are offered, one for each entity
            // type: a project picked by job name, a company picked by client name, and a contact
            // picked by email. Each SourceField, "Name" or "Email", is a plain literal. Neither
            // value is among the SourceFields constants or the default mappings.
            return new ConnectorManualModeSetup
            {
                IsSupported = true,
                Settings = new List<ConnectorManualModeSetting>
    {
        new ConnectorManualModeSetting
        {
            // Taking the Name from a MANUAL_ constant keeps the text shown to the user identical
            // to the constant that other code compares against.
            Name = MANUAL_JOB_NAME,
            Description = "Enter the exact name of a single job to import from Abtrac",
            SourceField = "Name",
            Type = ConnectorMappingEntityType.Project
        },
        new ConnectorManualModeSetting
        {
            Name = MANUAL_CLIENT_NAME,
            Description = "Enter the exact name of a single client company to import from Abtrac",
            SourceField = "Name",
            Type = ConnectorMappingEntityType.Company
        },
        new ConnectorManualModeSetting
        {
            Name = MANUAL_CONTACT_EMAIL,
            Description = "Enter the email of a single client contact to import from Abtrac",
            SourceField = "Email",
            Type = ConnectorMappingEntityType.Contact
        }
    }
            };
        }

        /// <summary>
        /// The names of the settings, what's displayed on screen to the user.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// GetDefaultConfig takes its entry names from these constants, so the name shown to
            /// the user and the key used to find the setting are the same string. Editing the text
            /// therefore renames the setting everywhere the constant is used.
            /// </summary>
            public const string SQL_CONNECTION_STRING = "SQL Server Connection String";
            /// <summary>
            /// GetDefaultConfig sets the starting value to the string "0" and types it as String,
            /// so the value is held as text.
            /// </summary>
            public const string TIMESTAMP = "Last Sync Timestamp";
        }

        /// <summary>
        /// Holds the source-field names. Several values repeat across entity groups: JOB_COMMENT,
        /// CONTACT_COMMENT and CLIENT_COMMENT are all "Comment", and "Phone", "Fax" and "Bill
        /// Recipient" also appear in more than one group. Comparing a string alone cannot tell
        /// these groups apart. Some constants here do not appear in GetDefaultMappings, so changing
        /// them leaves the default mappings unaffected.
        /// </summary>
        public static class SourceFields
        {
            public const string JOB_ID = "Job ID";
            /// <summary>
            /// Has no entry in GetDefaultMappings, so it takes part only where code uses the
            /// constant directly.
            /// </summary>
            public const string JOB_CURRENT = "Current?";
            public const string JOB_COMPANY = "Company";
            public const string JOB_FIXED_FEE_QUOTE = "Fixed Fee Quote?";
            public const string JOB_FIXED_FEE = "Fixed Fee";
            public const string JOB_FIXED_FEE_DESCRIPTION = "Fixed Fee Description";
            public const string JOB_OWNER = "Job Owner";
            public const string JOB_CREATED = "Date Created";
            public const string JOB_BILLABLE = "Billable job?";
            public const string JOB_PROPOSAL_NUMBER = "Proposal Number";
            /// <summary>
            /// Of the twelve user-defined job fields, only 1 to 9 have default mappings, all typed
            /// String. Numbers 10 to 12 exist only as constants.
            /// </summary>
            public const string JOB_USER_1 = "User Defined 1";
            public const string JOB_USER_2 = "User Defined 2";
            public const string JOB_USER_3 = "User Defined 3";
            public const string JOB_USER_4 = "User Defined 4";
            public const string JOB_USER_5 = "User Defined 5";
            public const string JOB_USER_6 = "User Defined 6";
            public const string JOB_USER_7 = "User Defined 7";
            public const string JOB_USER_8 = "User Defined 8";
            public const string JOB_USER_9 = "User Defined 9";
            public const string JOB_USER_10 = "User Defined 10";
            public const string JOB_USER_11 = "User Defined 11";
            public const string JOB_USER_12 = "User Defined 12";

            /// <summary>
            /// Category, type and status map by default to "Category", "Type" and "Status", all
            /// typed String.
            /// </summary>
            public const string JOB_CATEGORY = "Job Category";
            public const string JOB_TYPE = "Job Type";
            public const string JOB_STATUS = "Job Status";

            /// <summary>
            /// In the defaults this is typed Contact rather than String and labelled "Contact".
            /// JOB_COMPANY is likewise typed Company.
            /// </summary>
            public const string JOB_CONTACT = "Job Contact"; 


            /// <summary>
            /// The job billing fields share their exact text with the client ones. For example,
            /// JOB_BILLING_ADDRESS_1 and CLIENT_BRANCH_ADDRESS_1 are both "Billing Address 1", and
            /// only the entity type in a mapping separates them.
            /// </summary>
            public const string JOB_BILL_RECIPIENT = "Bill Recipient";
            public const string JOB_BILL_RECIPIENT_ROLE = "Bill Recipient Role";
            public const string JOB_BILLING_ADDRESS_1 = "Billing Address 1";
            public const string JOB_BILLING_ADDRESS_2 = "Billing Address 2";
            public const string JOB_BILLING_ADDRESS_3 = "Billing Address 3";
            public const string JOB_BILLING_ADDRESS_4 = "Billing Address 4";
            public const string JOB_COMMENT = "Comment";

            /// <summary>
            /// Of the contact fields, only "Ext" has a different second string in the defaults,
            /// where it becomes "Extension".
            /// </summary>
            public const string CONTACT_ID = "Contact ID";
            public const string CONTACT_PHONE = "Phone";
            public const string CONTACT_MOBILE = "Mobile";
            public const string CONTACT_ROLE = "Role";
            public const string CONTACT_FAX = "Fax";
            public const string CONTACT_COMMENT = "Comment";
            public const string CONTACT_EXT = "Ext";
            public const string CONTACT_TITLE = "Title";

            /// <summary>
            /// In the defaults, "Client Number" is paired with "Client ID" and "Client
            /// Abbreviation" with "Abbreviation". All other client entries keep the same text in
            /// both strings, apart from "Create Date".
            /// </summary>
            public const string CLIENT_NUMBER = "Client Number";
            public const string CLIENT_ABBREVIATION = "Client Abbreviation";
            public const string CLIENT_WEBSITE = "Website";
            public const string CLIENT_COMMENT = "Comment";
            /// <summary>
            /// Typed Date in the defaults and paired with "Date created". That is the same second
            /// string used for the job's "Date Created", even though the two source texts differ.
            /// </summary>
            public const string CLIENT_CREATE_DATE = "Create Date";
            public const string CLIENT_TYPE = "Client Type";

            /// <summary>
            /// The four plain address lines are typed String and keep the same text in both mapping
            /// strings.
            /// </summary>
            public const string CLIENT_ADDRESS_1 = "Address 1";
            public const string CLIENT_ADDRESS_2 = "Address 2";
            public const string CLIENT_ADDRESS_3 = "Address 3";
            public const string CLIENT_ADDRESS_4 = "Address 4";
            public const string CLIENT_BILL_RECIPIENT = "Bill Recipient";
            public const string CLIENT_BRANCH_ADDRESS_1 = "Billing Address 1";
            public const string CLIENT_BRANCH_ADDRESS_2 = "Billing Address 2";
            public const string CLIENT_BRANCH_ADDRESS_3 = "Billing Address 3";
            public const string CLIENT_BRANCH_ADDRESS_4 = "Billing Address 4";
            /// <summary>
            /// The postal lines, together with CLIENT_BRANCH_PHONE and CLIENT_BRANCH_FAX, are
            /// mapped only under the Company entity. "Phone" and "Fax" also appear as contact
            /// fields with identical text.
            /// </summary>
            public const string CLIENT_BRANCH_POSTAL_1 = "Postal Address 1";
            public const string CLIENT_BRANCH_POSTAL_2 = "Postal Address 2";
            public const string CLIENT_BRANCH_POSTAL_3 = "Postal Address 3";
            public const string CLIENT_BRANCH_POSTAL_4 = "Postal Address 4";
            public const string CLIENT_BRANCH_PHONE = "Phone";
            public const string CLIENT_BRANCH_FAX = "Fax";

        }
    }
}
