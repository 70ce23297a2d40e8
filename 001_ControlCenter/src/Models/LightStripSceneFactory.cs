/*
 * Builds LightStripScene objects from a device's lights value or from a schema, and routes a
 * schema of either kind to the legacy or Pro factory. Device scenes keep the device's id and get
 * it as schema id only if it is a configured default. Schema scenes take the schema's timing and
 * cloned colors.
 */
using System;
using System.Linq;
using Configuration = ControlCenter.Configuration;

namespace ControlCenter.Models
{
    public static class LightStripSceneFactory
    {
        public static LightStripScene CreateFromDevice(WiFiAccessoryLightsValue lightsValue, string uniqueDeviceId)
        {
            // Name falls back to Id when the device sends none; SchemaId is the device id when it
            // is one of the configured default ids, otherwise the fallback id.
            var scene = new LightStripScene
            {
                LightStripDeviceUniqueID = uniqueDeviceId,
                Name = lightsValue.Name ?? lightsValue.Id,
                Id = lightsValue.Id,
                SchemaId = Configuration.Globals.LightStripSceneDefaultIds.Contains(lightsValue.Id) ? lightsValue.Id : "com.elmetec.cc.scene.fallback",
            };

            // Each element overwrites these, so the last element's timing wins; with no elements
            // both stay 0.
            var durationMs = 0;
            var transitionMs = 0;

            foreach (var sceneElement in lightsValue.SceneElements)
            {
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                var brightness = Convert.ToInt32(Math.Round(sceneElement.Brightness.Value));
                var hue = Convert.ToInt32(Math.Round(sceneElement.Hue.Value));
                var saturation = Convert.ToInt32(Math.Round(sceneElement.Saturation.Value));
                durationMs = sceneElement.DurationMs.Value;
                transitionMs = sceneElement.TransitionMs.Value;
                scene.Colors.Add(new FavoriteColor { Brightness = brightness, Hue = hue, Saturation = saturation });
            }

            scene.TransitionSpeed = TransitionSpeedConverter.ToTransitionSpeed(transitionMs);
            scene.DurationMs = durationMs;

            return scene;
        }

        public static LightStripScene CreateFromSchema(LightStripSceneSchema schema, string uniqueDeviceId, string customName = null)
        {
            // Without customName the scene reuses the schema's name and id; with one it gets a new
            // GUID id, so named copies of one schema get distinct ids while SchemaId still points
            // at the schema.
            var scene = new LightStripScene
            {
                LightStripDeviceUniqueID = uniqueDeviceId,
                Name = customName ?? schema.Name,
                Id = customName == null ? schema.Id : Guid.NewGuid().ToString(),
                SchemaId = schema.Id,
                TransitionSpeed = schema.TransitionSpeed,
                DurationMs = schema.DurationMs,
                Colors = schema.Colors.Select(c => c.Clone<FavoriteColor>()).ToList(),
            };

            return scene;
        }

        public static LightStripSceneBase CreateFromSchema(LightStripSceneSchemaBase schema, string uniqueDeviceId, string customName = null)
        {
            // A null schema or any other schema type matches neither pattern and yields null.
            if (schema is LightStripSceneSchema legacySchema)
            {
                return CreateFromSchema(legacySchema, uniqueDeviceId, customName);
            }
            else if (schema is LightStripSceneProSchema lightStripProSchema)
            {
                return LightStripSceneProFactory.CreateFromSchema(lightStripProSchema, uniqueDeviceId, customName);
            }

            return null;
        }
    }
}
