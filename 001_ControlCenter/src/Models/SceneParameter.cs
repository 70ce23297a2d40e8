using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ControlCenter.Models
{
    /// <summary>
    /// One parameter of a scene schema: its name, type, bounds and default value. A pro scene
    /// stores only the values (<see cref="SceneParamValue"/>), matched to the parameter by name.
    /// </summary>
    public class SceneParameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public SceneParameterType Type { get; set; }

        public int? Min { get; set; }

        public int? Max { get; set; }

        [XmlElement("ColorList", typeof(ColorListParamValue))]
        [XmlElement("Color", typeof(ColorParamValue))]
        [XmlElement("Int", typeof(IntParamValue))]
        [XmlElement("String", typeof(StringParamValue))]
        [XmlElement("IntList", typeof(IntListParamValue))]
        public SceneParamValue Default { get; set; }
    }

    /// <summary>
    /// The value of one scene parameter, stored with a pro scene.
    /// </summary>
    public abstract class SceneParamValue
    {
        [XmlAttribute]
        public string Name { get; set; }

        public abstract object GetValue();

        /// <summary>
        /// Copies the value of a parameter model (see <see cref="SceneBaseParamModel.GetValue"/>)
        /// into this value.
        /// </summary>
        public abstract void SetValue(object value);

        public SceneParamValue Clone()
        {
            var clone = (SceneParamValue)MemberwiseClone();
            clone.SetValue(GetValue());
            return clone;
        }

        public bool ValueEquals(SceneParamValue other)
        {
            if (other is null || other.GetType() != GetType() || other.Name != Name)
                return false;

            var value = GetValue();
            var otherValue = other.GetValue();
            if (value is System.Collections.IEnumerable list && otherValue is System.Collections.IEnumerable otherList && value is not string)
                return list.Cast<object>().SequenceEqual(otherList.Cast<object>());
            return Equals(value, otherValue);
        }
    }

    public class ColorListParamValue : SceneParamValue
    {
        public List<FavoriteColor> Value { get; set; } = [];

        public override object GetValue() => Value;

        public override void SetValue(object value) => Value = ((IEnumerable<FavoriteColor>)value).Select(c => c.Clone<FavoriteColor>()).ToList();
    }

    public class ColorParamValue : SceneParamValue
    {
        public FavoriteColor Value { get; set; }

        public override object GetValue() => Value;

        public override void SetValue(object value) => Value = ((FavoriteColor)value)?.Clone<FavoriteColor>();
    }

    /// <summary>
    /// The value of an Int or IntEnum parameter.
    /// </summary>
    public class IntParamValue : SceneParamValue
    {
        public int Value { get; set; }

        public override object GetValue() => Value;

        public override void SetValue(object value) => Value = (int)value;
    }

    public class StringParamValue : SceneParamValue
    {
        public string Value { get; set; }

        public override object GetValue() => Value;

        public override void SetValue(object value) => Value = (string)value;
    }

    public class IntListParamValue : SceneParamValue
    {
        public List<int> Value { get; set; } = [];

        public override object GetValue() => Value;

        public override void SetValue(object value) => Value = new List<int>((IEnumerable<int>)value);
    }
}
