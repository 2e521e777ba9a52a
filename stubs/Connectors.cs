// A stand-in for the host's SDK: the base classes that a connector's describer and engine derive from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Attribute = Contracts.Data.ImportModel.Attribute;

namespace SynergyServerScripting.Connectors
{
    public abstract class BaseConnectorDescriber<TEngine> where TEngine : BaseConnectorEngine
    {
        public abstract string GetFriendlyName();
        public abstract IList<ConnectorConfigInfo> GetDefaultConfig();
        public abstract IList<ConnectorDefaultMapping> GetDefaultMappings();
        public abstract string GetDownloadLink();
        public abstract byte[] GetLogoSmall(ILogger logger);
        public abstract byte[] GetLogoLarge(ILogger logger);
        public abstract ConnectorManualModeSetup GetTestModeSetup();

        /// <summary>
        /// Reads the whole stream. A null stream, as for a resource that isn't there, throws.
        /// </summary>
        public static byte[] GetResourceImageBytes(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }

    public abstract class BaseConnectorEngine
    {
        protected ConnectorInfo _connector_instance;
        protected ConnectorRunType _connector_run_type;
        readonly List<ConnectorManualModeSetting> _manual_mode_settings;
        readonly HashSet<ImportEntity> _included = new HashSet<ImportEntity>();

        protected BaseConnectorEngine(ConnectorInfo connector_instance, ILogger logger, ConnectorRunType connector_run_type,
            List<ConnectorManualModeSetting> manual_mode_settings, List<ConnectorMappingExclusion> mapping_exclusions)
        {
            _connector_instance = connector_instance;
            _connector_run_type = connector_run_type;
            _manual_mode_settings = manual_mode_settings ?? new List<ConnectorManualModeSetting>();
        }

        protected abstract int EngineRevision { get; }
        public abstract ModelRoot MyExtractData();
        protected abstract void ApplyTestModeFiltering(ModelRoot import_model);
        public abstract void OnAfterImport();
        public abstract ConnectorLicenseDetail GetLicenseDetail();

        /// <summary>
        /// The run that the host starts once the connector's licence check has passed. A test-mode
        /// (Manual) run keeps only the entities that ApplyTestModeFiltering marked.
        /// </summary>
        public ModelRoot RunImport()
        {
            var model = MyExtractData();
            ApplyTestModeFiltering(model);
            if (_connector_run_type == ConnectorRunType.Manual)
            {
                model.Companies.RemoveAll(e => !_included.Contains(e));
                model.Contacts.RemoveAll(e => !_included.Contains(e));
                model.Projects.RemoveAll(e => !_included.Contains(e));
            }
            OnAfterImport();
            return model;
        }

        /// <summary>
        /// The value that the user entered for the named test-mode input, or null.
        /// </summary>
        protected string GetTestModeSetting(string name)
        {
            return _manual_mode_settings.FirstOrDefault(s => s.Name == name)?.Value;
        }

        protected void MarkFilterEntityIncluded<T>(IEnumerable<T> entities, Func<T, bool> filter) where T : ImportEntity
        {
            _included.UnionWith(entities.Where(filter));
        }

        /// <summary>
        /// An attribute from a field name and a value: a string, a database value or a linked entity.
        /// </summary>
        protected Attribute CreateAttrib(string field_name, object value)
        {
            return new Attribute { Name = field_name, Value = value };
        }

        /// <summary>
        /// The entity's attribute for the source field. The host's remapping is not rebuilt.
        /// </summary>
        protected Attribute ResolveMappedAttrib(ImportEntity entity, string source_field)
        {
            return entity.Attributes.FirstOrDefault(a => a.Name == source_field);
        }
    }
}
