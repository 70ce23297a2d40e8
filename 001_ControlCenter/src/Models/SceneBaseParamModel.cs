using System;
using Obvoto.BaseClasses.WPF;

namespace ControlCenter.Models
{
    /// <summary>
    /// One editable parameter of a scene in the UI. The value is kept in <see cref="Value"/>;
    /// each subclass exposes it under its own typed property, named by
    /// <see cref="ValuePropertyName"/>.
    /// </summary>
    public abstract class SceneBaseParamModel : NotifiableData, ICloneable
    {
        private object _value;

        protected SceneBaseParamModel(SceneParameter sceneParam)
        {
            Type = sceneParam?.Type ?? SceneParameterType.Unknown;
            Name = sceneParam?.Name;
            Min = sceneParam?.Min ?? 0;
            Max = sceneParam?.Max ?? 0;
        }

        protected abstract string ValuePropertyName { get; }

        public SceneParameterType Type { get; }
        public string Name { get; }
        public int Min { get; }
        public int Max { get; }
        public object Value => _value;

        /// <summary>
        /// Raised after the value has changed, also for changes inside a list value.
        /// </summary>
        public event Action<SceneBaseParamModel> ParamValueChanged;

        public virtual object GetValue() => Value;

        /// <summary>
        /// Returns false, and raises nothing, when the new value equals the old one.
        /// </summary>
        public virtual bool SetValue(object value)
        {
            if (Equals(_value, value))
            {
                return false;
            }

            _value = value;
            NotifyPropertyChanged(ValuePropertyName);
            OnParamValueChanged();
            return true;
        }

        /// <summary>
        /// The clone starts without the listeners of this instance's ParamValueChanged.
        /// </summary>
        public virtual object Clone()
        {
            var clone = (SceneBaseParamModel)MemberwiseClone();
            clone.ParamValueChanged = null;
            return clone;
        }

        protected void OnParamValueChanged()
        {
            ParamValueChanged?.Invoke(this);
        }
    }
}
