/*
 * Wraps an Int parameter for the UI as DeviceValue, kept boxed in the base Value.
 */
using System;

namespace ControlCenter.Models
{
    public class SceneIntParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "DeviceValue";

        /// <summary>
        /// A missing value starts at the parameter's minimum.
        /// </summary>
        public SceneIntParamModel(SceneParameter sceneParam, IntParamValue param) : base(sceneParam)
        {
            // A null sceneParam gives type Unknown and throws too; IntEnum parameters need
            // SceneIntEnumParamModel.
            if (Type != SceneParameterType.Int) throw new ArgumentException("Parameter is not of type Int");
            // Min is 0 when the schema sets none, so a missing value with no Min starts at 0.
            DeviceValue = param?.Value ?? Min;
        }

        public int DeviceValue
        {
            get => (int)Value;
            set => SetValue(value);
        }
    }
}
