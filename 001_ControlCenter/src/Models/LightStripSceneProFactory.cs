using System;
using System.Linq;

namespace ControlCenter.Models
{
    public static class LightStripSceneProFactory
    {
        /// <summary>
        /// The scene takes a copy of each parameter default of the schema. As for legacy scenes,
        /// a custom name (also an empty one) gives a new id; without one the scene keeps the
        /// schema's id and name.
        /// </summary>
        public static LightStripScenePro CreateFromSchema(LightStripSceneProSchema schema, string uniqueDeviceId, string customName)
        {
            return new LightStripScenePro
            {
                LightStripDeviceUniqueID = uniqueDeviceId,
                Name = customName ?? schema.Name,
                Id = customName == null ? schema.Id : Guid.NewGuid().ToString(),
                SchemaId = schema.Id,
                Parameters = schema.Parameters
                    .Where(p => p.Default != null)
                    .Select(p =>
                    {
                        var value = p.Default.Clone();
                        value.Name = p.Name;
                        return value;
                    })
                    .ToList(),
            };
        }
    }
}
