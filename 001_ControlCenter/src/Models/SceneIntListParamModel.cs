/*
 * Models a scene parameter that holds a list of integers. The list is kept as an
 * ObservableCollection in the base Value and copied in and out as plain lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ControlCenter.ViewModels;

namespace ControlCenter.Models
{
    public class SceneIntListParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "DeviceValue";

        public SceneIntListParamModel(SceneParameter sceneParam, IntListParamValue param) : base(sceneParam)
        {
            if (Type != SceneParameterType.IntList) throw new ArgumentException("Parameter is not of type IntList");
            // A null param yields an empty list.
            DeviceValue = new ObservableCollection<int>(param?.Value ?? new());
        }

        public ObservableCollection<int> DeviceValue
        {
            get => (ObservableCollection<int>)Value;
            set => SetValue(value);
        }

        public override object GetValue()
        {
            // Returns a copy, so changing it leaves the stored collection untouched.
            return new List<int>(DeviceValue);
        }

        public override bool SetValue(object? value)
        {
            // Any value that is not an IList<int>, including null, returns false and leaves Value
            // unchanged.
            if (value is IList<int> list)
            {
                value = new ObservableCollection<int>(list);
                return base.SetValue(value);
            }
            return false;
        }
    }
}
