using System.Collections.Generic;
using System.Xml.Serialization;

namespace ControlCenter.Models
{
    /// <summary>
    /// A scene template: the built-in schemas ship with the program (Scenes/SceneSchemas.xml,
    /// read by <see cref="ScenesFileManager"/>); a scene made from one keeps its id as SchemaId.
    /// </summary>
    public abstract class LightStripSceneSchemaBase
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }

        [XmlIgnore]
        public string DisplayName => string.IsNullOrEmpty(Name) ? Id : Name;
    }

    /// <summary>
    /// A schema of a legacy scene: a list of colours shown one after another.
    /// </summary>
    public class LightStripSceneSchema : LightStripSceneSchemaBase
    {
        public TransitionSpeed TransitionSpeed { get; set; }
        public int DurationMs { get; set; }
        public List<FavoriteColor> Colors { get; set; } = [];
    }

    /// <summary>
    /// The effects that <see cref="ProSceneGenerator"/> draws on the LEDs of a strip.
    /// </summary>
    public enum ProSceneEffect
    {
        /// <summary>The colours spread along the strip and move along it.</summary>
        Gradient,
        /// <summary>One lit LED with a fading tail runs along the strip.</summary>
        Chase,
        /// <summary>Single LEDs light up here and there.</summary>
        Sparkle
    }

    /// <summary>
    /// A schema of a pro scene: an effect and the parameters that shape it, with their defaults.
    /// </summary>
    public class LightStripSceneProSchema : LightStripSceneSchemaBase
    {
        public ProSceneEffect Effect { get; set; }

        /// <summary>
        /// Number of scene elements (animation steps) each LED gets.
        /// </summary>
        public int Steps { get; set; } = 16;

        /// <summary>
        /// A chase runs back and forth instead of starting over at the first LED.
        /// </summary>
        public bool Bounce { get; set; }

        [XmlElement("Parameter")]
        public List<SceneParameter> Parameters { get; set; } = [];
    }

    /// <summary>
    /// A schema as the scene list offers it for new scenes.
    /// </summary>
    public class LightStripSceneSchemaModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string DisplayName => string.IsNullOrEmpty(Name) ? Id : Name;
    }

    /// <summary>
    /// The root of the schema data file.
    /// </summary>
    [XmlRoot("SceneSchemas")]
    public class LightStripSceneSchemaList
    {
        [XmlElement("Scene", typeof(LightStripSceneSchema))]
        [XmlElement("ProScene", typeof(LightStripSceneProSchema))]
        public List<LightStripSceneSchemaBase> Schemas { get; set; } = [];
    }
}
