using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses
{
    /// <summary>
    /// An authorized request containing events. This object is POSTed to a route specific to a developer’s API Key or Workspace ID.
    /// </summary>
    [DataContract]
    public class MParticleRequest
    {
        #region Member Variables

        // Common device and application information included with every event.
        private static readonly MParticleDeviceInfo CommonDeviceInfo = new MParticleDeviceInfo();

        /// <summary>
        /// Every member uses EmitDefaultValue = false, so null values (for example user_attributes,
        /// mpid and ip, which are never set here) are left out of the JSON entirely.
        /// </summary>
        private MParticleEvent[] eventsValue;
        private MParticleDeviceInfo deviceInfoValue;
        private string sourceRequestIDValue;
        private object userAttributesValue;
        private object[] deletedUserAttributesValue;
        private Dictionary<string, string> userIdentitiesValue;
        /// <summary>
        /// Built fresh for every request, so the version is read from the entry assembly each time.
        /// </summary>
        private MParticleApplicationInfo appLicationInfoValue;
        /// <summary>
        /// Nullable so that a schema version that was never set is omitted rather than sent as 0.
        /// </summary>
        private Nullable<int> schemaVersionValue;
        private string environmentValue;
        private MParticleContext contextValue;
        /// <summary>
        /// Nullable for the same reason: an unset ID is omitted rather than sent as 0.
        /// </summary>
        private Nullable<UInt64> mParticleIDValue;
        private string ipValue;

        /// <summary>
        /// Value
        /// </summary>
        [DataMember(Name = "events", EmitDefaultValue = false)]
        public MParticleEvent[] Events
        {
            get
            {
                return eventsValue;
            }
            set
            {
                eventsValue = value;
            }
        }

        /// <summary>
        /// Value
        /// </summary>
        [DataMember(Name = "device_info", EmitDefaultValue = false)]
        public MParticleDeviceInfo DeviceInfo
        {
            get
            {
                return this.deviceInfoValue;
            }
            set
            {
                this.deviceInfoValue = value;
            }
        }

        /// <summary>
        /// Userflow Request ID. A client-generated UUID for identifying this request, for rate limit debugging.
        /// </summary>
        [DataMember(Name = "source_request_id", EmitDefaultValue = false)]
        public string SourceRequestID
        {
            get
            {
                return sourceRequestIDValue;
            }
            set
            {
                sourceRequestIDValue = value;
            }
        }

        /// <summary>
        /// A JSON of user attributes, e.g. {“gender”: “non-binary”}; currently, nested attributes are not supported
        /// </summary>
        [DataMember(Name = "user_attributes", EmitDefaultValue = false)]
        public object UserAttributes
        {
            get
            {
                return userAttributesValue;
            }
            set
            {
                userAttributesValue = value;
            }
        }

        /// <summary>
        /// A JSON array of user attributes to delete e.g. [“birth_date”, “gender”]; currently, this action does not support deleting nested attributes
        /// </summary>
        [DataMember(Name = "deleted_user_attributes", EmitDefaultValue = false)]
        public object[] DeletedUserAttributes
        {
            get
            {
                return deletedUserAttributesValue;
            }
            set
            {
                deletedUserAttributesValue = value;
            }
        }

        /// <summary>
        /// A JSON array of user identities, including customer ID, email, Facebook ID, Twitter handle and more
        /// </summary>
        [DataMember(Name = "user_identities", EmitDefaultValue = false)]
        public Dictionary<string, string> UserIdentities
        {
            get
            {
                return userIdentitiesValue;
            }
            set
            {
                userIdentitiesValue = value;
            }
        }

        /// <summary>
        /// Provides information about the underlying application.
        /// </summary>
        [DataMember(Name = "application_info", EmitDefaultValue = false)]
        public MParticleApplicationInfo ApplicationInfo
        {
            get
            {
                return appLicationInfoValue;
            }
            set
            {
                appLicationInfoValue = value;
            }
        }

        /// <summary>
        /// Version of the event schema; currently 2
        /// </summary>
        [DataMember(Name = "schema_version", EmitDefaultValue = false)]
        public Nullable<int> SchemaVersion
        {
            get
            {
                return schemaVersionValue;
            }
            set
            {
                schemaVersionValue = value;
            }
        }

        /// <summary>
        /// The runtime environment; should always be production
        /// </summary>
        [DataMember(Name = "environment", EmitDefaultValue = false)]
        public string Environment
        {
            get
            {
                return environmentValue;
            }
            set
            {
                environmentValue = value;
            }
        }

        /// <summary>
        /// A JSON object describing the event source’s context, not yet used
        /// </summary>
        [DataMember(Name = "context", EmitDefaultValue = false)]
        public MParticleContext Context
        {
            get
            {
                return contextValue;
            }
            set
            {
                contextValue = value;
            }
        }

        /// <summary>
        /// The internal mParticle ID, returned by our app identity service to populate cross-device identity
        /// </summary>
        [DataMember(Name = "mpid", EmitDefaultValue = false)]
        public Nullable<ulong> mParticleID
        {
            get
            {
                return mParticleIDValue;
            }
            set
            {
                mParticleIDValue = value;
            }
        }

        /// <summary>
        /// The IP address of the client
        /// </summary>
        [DataMember(Name = "ip", EmitDefaultValue = false)]
        public string IP
        {
            get
            {
                return ipValue;
            }
            set
            {
                ipValue = value;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// A new request is built for every batch, so the registry is read and a new request ID is
        /// made on every upload.
        /// </summary>
        public MParticleRequest(bool isSessionStart = false, string applicationName = "", string package = "")
        {
            // Generate a unique and anonymous request ID
            SourceRequestID = Guid.NewGuid().ToString();

            // Version of the event schema
            SchemaVersion = 2;

            // Current environment: Debug or Production. We'll always use "Production" for the time being.
            Environment = "Production";

            // Add all common data
            using (var registryKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var registryKeySOFTWARE = registryKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                // Anonymous hardware ID
                string userID = registryKeySOFTWARE.GetValue("MachineGuid").ToString().Replace(@"\", "").Replace("/", "");

                // User Identities
                UserIdentities = new Dictionary<string, string>();
                // The machine GUID with slashes and backslashes removed serves as an anonymous
                // per-machine identity; it stays the same across sessions and users on the same
                // machine.
                UserIdentities.Add("software_id", userID);

                // General application information
                ApplicationInfo = new MParticleApplicationInfo(applicationName, package);

                // General device information
                DeviceInfo = CommonDeviceInfo;

                // Environment/context information
                Context = new MParticleContext();
            }
        }

        #endregion
    }
}
