using System;

namespace ControlCenter.Models
{
    /// <summary>
    /// An int that takes one of a fixed set of device values, such as the transition speed in
    /// milliseconds (see <see cref="TransitionSpeedConverter"/>).
    /// </summary>
    public class SceneIntEnumParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "DeviceValue";

        public SceneIntEnumParamModel(SceneParameter sceneParam, IntParamValue param) : base(sceneParam)
        {
            if (Type != SceneParameterType.IntEnum) throw new ArgumentException("Parameter is not of type IntEnum");
            DeviceValue = param?.Value ?? Min;
        }

        public int DeviceValue
        {
            get => (int)Value;
            set => SetValue(value);
        }
    }
}
