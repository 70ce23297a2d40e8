/*
 * Holds the parameter values of a pro scene and keeps them in step with two other sources: a scene
 * from the device is deep-copied, while UI parameter models update values matched by name and add
 * values for names not yet stored. Equality compares the values pairwise in list order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ControlCenter.Models
{
    /// <summary>
    /// A scene of a pro accessory: the values of its schema's parameters. The values for each LED
    /// are worked out from them by <see cref="ProSceneGenerator"/> when the scene is sent.
    /// </summary>
    public class LightStripScenePro : LightStripSceneBase
    {
        /// <summary>
        /// Each element name maps to one value subclass, so the list comes back from XML with the
        /// same concrete types it was written with.
        /// </summary>
        [XmlElement("ColorList", typeof(ColorListParamValue))]
        [XmlElement("Color", typeof(ColorParamValue))]
        [XmlElement("Int", typeof(IntParamValue))]
        [XmlElement("String", typeof(StringParamValue))]
        [XmlElement("IntList", typeof(IntListParamValue))]
        public List<SceneParamValue> Parameters { get; set; } = [];

        public override void CopyFromDevice(LightStripSceneBase otherScene)
        {
            base.CopyFromDevice(otherScene);
            // otherScene must be a pro scene or the cast throws; cloning each value keeps the two
            // scenes from sharing value objects.
            Parameters = ((LightStripScenePro)otherScene).Parameters.Select(p => p.Clone()).ToList();
        }

        /// <summary>
        /// Takes the value of each parameter model that has a value and a name.
        /// </summary>
        public override void CopyFromUI(LightStripSceneModel otherScene)
        {
            base.CopyFromUI(otherScene);
            foreach (var param in otherScene.Parameters.Where(p => p.Name != null && p.GetValue() != null))
            {
                // Matching is by name; with duplicate names only the first value is updated.
                var value = Parameters.FirstOrDefault(v => v.Name == param.Name);
                if (value == null)
                {
                    value = CreateValue(param.Type);
                    // A type with no value class, such as Unknown, is skipped rather than stored
                    // as null.
                    if (value == null)
                        continue;
                    value.Name = param.Name;
                    Parameters.Add(value);
                }
                value.SetValue(param.GetValue());
            }
        }

        private static SceneParamValue CreateValue(SceneParameterType type) => type switch
        {
            SceneParameterType.ColorList => new ColorListParamValue(),
            SceneParameterType.Color => new ColorParamValue(),
            SceneParameterType.Int or SceneParameterType.IntEnum => new IntParamValue(),
            SceneParameterType.String => new StringParamValue(),
            SceneParameterType.IntList => new IntListParamValue(),
            _ => null,
        };

        public override bool Equals(object obj)
        {
            // Order matters: the same values in another order make the scenes unequal, and
            // ValueEquals also compares names.
            return obj is LightStripScenePro other
                && EqualsBase(other)
                && Parameters.Count == other.Parameters.Count
                && Parameters.Zip(other.Parameters, (a, b) => a.ValueEquals(b)).All(e => e);
        }

        public override int GetHashCode() => base.GetHashCode();
    }
}
