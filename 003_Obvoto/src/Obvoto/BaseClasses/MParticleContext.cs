/*
 * Data-contract wrapper that serializes one location object under the key "location"; the
 * constructor creates a fresh MParticleLocation so it starts non-null.
 */
namespace Obvoto.BaseClasses
{
    [System.Runtime.Serialization.DataContract]
    public class MParticleContext
    {
        private MParticleLocation location;

        public MParticleContext()
        {
            Location = new MParticleLocation();
        }

        [System.Runtime.Serialization.DataMember(Name = "location", EmitDefaultValue = false)]
        public MParticleLocation Location
        {
            get { return location; }
            set { location = value; }
        }
    }
}
