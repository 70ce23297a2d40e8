/*
 * Carries the application name, version, build number and package placed in every analytics
 * request body, taking version and build from the entry assembly when constructed. Because each
 * member sets EmitDefaultValue to false, a null value is left out of the serialized JSON instead
 * of being written as null.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses
{
    /// <summary>
    /// Information about the current application.
    /// </summary>
    [DataContract]
    public class MParticleApplicationInfo
    {
        #region Member Variables

        private string appNameValue;
        private string appVersionValue;
        private string appBuildNumberValue;
        private string packageValue;

        /// <summary>
        /// Application name
        /// </summary>
        [DataMember(Name = "application_name", EmitDefaultValue = false)]
        public string ApplicationName
        {
            get
            {
                return appNameValue;
            }
            set
            {
                appNameValue = value;
            }
        }

        /// <summary>
        /// Version, i.e. "1.3"
        /// </summary>
        [DataMember(Name = "application_version", EmitDefaultValue = false)]
        public string ApplicationVersion
        {
            get
            {
                return appVersionValue;
            }
            set
            {
                appVersionValue = value;
            }
        }

        /// <summary>
        /// Build number, i.e. "4951"
        /// </summary>
        [DataMember(Name = "application_build_number", EmitDefaultValue = false)]
        public string ApplicationBuildNumber
        {
            get
            {
                return appBuildNumberValue;
            }
            set
            {
                appBuildNumberValue = value;
            }
        }

        /// <summary>
        /// Package, i.e. "com.obvoto.streamcontroller"
        /// </summary>
        [DataMember(Name = "package", EmitDefaultValue = false)]
        public string Package
        {
            get
            {
                return packageValue;
            }
            set
            {
                packageValue = value;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// MParticleRequest creates a new instance for every request it builds, so the entry
        /// assembly's version is read again on each upload.
        /// </summary>
        public MParticleApplicationInfo(string applicationName, string package)
        {
            // General application information
            var appName = Assembly.GetEntryAssembly().GetName();
            ApplicationName = applicationName;
            // Only Major, Minor and Build go into the version string. For example, assembly
            // version 1.3.0.4951 gives "1.3.0".
            ApplicationVersion = $"{appName.Version.Major}.{appName.Version.Minor}.{appName.Version.Build}";
            // The Revision part becomes the build number, so the same 1.3.0.4951 yields "4951".
            ApplicationBuildNumber = appName.Version.Revision.ToString();
            Package = package;
        }

        #endregion
    }
}
