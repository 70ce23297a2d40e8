/*
 * Models a string scene parameter whose DeviceValue reads and writes the base Value. The
 * constructor throws if the parameter type is not String.
 */
using System;
using System.Windows;

namespace ControlCenter.Models
{
    public class SceneStringParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "DeviceValue";

        public SceneStringParamModel(SceneParameter sceneParam, StringParamValue param) : base(sceneParam)
        {
            if (Type != SceneParameterType.String) throw new ArgumentException("Parameter is not of type String");
            // A null param leaves DeviceValue unset.
            if (param != null) DeviceValue = param.Value;
        }

        public string DeviceValue
        {
            get => (string)Value;
            set => SetValue(value);
        }
    }
}
