// A stand-in for the host's SDK: the settings, mappings, test-mode inputs and logger that a
// connector describes itself and runs with.
using System;
using System.Collections.Generic;

namespace Contracts.Data
{
    public interface ILogger
    {
        void LogException(string message, Exception exception);
    }

    public enum ConnectorConfigInfoType { String }

    public class ConnectorConfigInfo
    {
        public string name { get; set; }
        public string value { get; set; }
        public ConnectorConfigInfoType type { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// One configured instance of a connector, with the settings that the user saved for it.
    /// </summary>
    public class ConnectorInfo
    {
        public List<ConnectorConfigInfo> configuration { get; set; } = new List<ConnectorConfigInfo>();
    }

    public enum ConnectorMappingEntityType { Company, Contact, Project }

    public enum AttributeType { String, Date, YesNo, Real, Company, Contact }

    public class ConnectorDefaultMapping
    {
        public ConnectorDefaultMapping(ConnectorMappingEntityType entity_type, string source_field, string target_field, AttributeType attribute_type)
        {
            EntityType = entity_type;
            SourceField = source_field;
            TargetField = target_field;
            AttributeType = attribute_type;
        }

        public ConnectorMappingEntityType EntityType { get; }
        public string SourceField { get; }
        public string TargetField { get; }
        public AttributeType AttributeType { get; }
    }

    public class ConnectorManualModeSetup
    {
        public bool IsSupported { get; set; }
        public List<ConnectorManualModeSetting> Settings { get; set; }
    }

    /// <summary>
    /// A test-mode input: the describer sets what the user is asked, and Value holds what the user entered.
    /// </summary>
    public class ConnectorManualModeSetting
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string SourceField { get; set; }
        public ConnectorMappingEntityType Type { get; set; }
        public string Value { get; set; }
    }

    public enum ConnectorRunType { Automatic, Manual }

    public class ConnectorMappingExclusion
    {
    }

    public class ConnectorLicenseDetail
    {
        public Guid ConnectorLicenseId { get; set; }
        public bool RequiresLicense { get; set; }
    }
}
