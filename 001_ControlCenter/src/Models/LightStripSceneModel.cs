using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obvoto.BaseClasses.WPF;

namespace ControlCenter.Models
{
    /// <summary>
    /// A scene as the UI shows and edits it. The values of its parameters are compared with the
    /// state taken by <see cref="RefreshInitialState"/> (the state last sent to or read from the
    /// accessory) to tell whether the scene <see cref="WasModified"/>.
    /// </summary>
    public class LightStripSceneModel : NotifiableData
    {
        public const string FallbackSchemaId = "com.elmetec.cc.scene.fallback";

        private string _name;
        private bool _isActive;
        private bool _isEditingSceneName;
        private List<object> _initialValues = [];

        public string Id { get; private set; }
        public string SchemaId { get; private set; }
        public string LightStripDeviceUniqueID { get; private set; }

        /// <summary>
        /// A legacy scene is a <see cref="LightStripScene"/>: a list of colours, not a pro scene.
        /// </summary>
        public bool IsLegacyScene { get; private set; }

        /// <summary>
        /// A change made here (by the user) raises <see cref="SceneNameChanged"/>.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (SetProperty(ref _name, value))
                {
                    SceneNameChanged?.Invoke(this);
                }
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public bool IsEditingSceneName
        {
            get => _isEditingSceneName;
            set => SetProperty(ref _isEditingSceneName, value);
        }

        public ObservableCollection<SceneBaseParamModel> Parameters { get; } = [];

        /// <summary>
        /// The colours of the scene: those of its colour list, else those of its colour parameters.
        /// </summary>
        public ObservableCollection<FavoriteColor> Colors =>
            Parameters.OfType<SceneColorListParamModel>().FirstOrDefault()?.Colors
            ?? new ObservableCollection<FavoriteColor>(Parameters.OfType<SceneColorParamModel>().Select(p => p.Color));

        public bool WasModified =>
            Parameters.Count != _initialValues.Count
            || Parameters.Where((p, i) => !SameValue(p.GetValue(), _initialValues[i])).Any();

        /// <summary>
        /// Only a scene made from a built-in schema can go back to it.
        /// </summary>
        public bool CanBeReset => SchemaId != null && SchemaId != FallbackSchemaId;

        public event Action<LightStripSceneModel> SceneNameChanged;

        public static LightStripSceneModel CreateFromSaved(LightStripSceneBase scene)
        {
            var model = new LightStripSceneModel();
            model.CopyFrom(scene, false);
            return model;
        }

        /// <summary>
        /// Takes the identity and the parameters of a stored scene. For the active scene the
        /// initial state is kept, so that the copied values count as changes still to be sent
        /// to the accessory; any other scene takes them as its initial state.
        /// </summary>
        public void CopyFrom(LightStripSceneBase scene, bool isActive)
        {
            Id = scene.Id;
            SchemaId = scene.SchemaId;
            LightStripDeviceUniqueID = scene.LightStripDeviceUniqueID;
            IsLegacyScene = scene is LightStripScene;
            // Set through the field: a name that comes from the stored scene is no rename.
            SetProperty(ref _name, scene.Name, nameof(Name));

            foreach (var param in Parameters)
            {
                param.ParamValueChanged -= OnParamValueChanged;
            }
            Parameters.Clear();
            foreach (var param in CreateParameters(scene))
            {
                param.ParamValueChanged += OnParamValueChanged;
                Parameters.Add(param);
            }

            if (!isActive)
            {
                RefreshInitialState();
            }
            NotifyPropertyChanged(nameof(Id));
            NotifyPropertyChanged(nameof(SchemaId));
            NotifyPropertyChanged(nameof(IsLegacyScene));
            NotifyPropertyChanged(nameof(Colors));
            NotifyPropertyChanged(nameof(WasModified));
            NotifyPropertyChanged(nameof(CanBeReset));
        }

        public void RefreshInitialState()
        {
            _initialValues = Parameters.Select(p => Snapshot(p.GetValue())).ToList();
            NotifyPropertyChanged(nameof(WasModified));
        }

        /// <summary>
        /// Puts every parameter back to its initial state.
        /// </summary>
        public void DiscardChanges()
        {
            if (!WasModified)
            {
                return;
            }

            for (var i = 0; i < Parameters.Count && i < _initialValues.Count; i++)
            {
                Parameters[i].SetValue(Snapshot(_initialValues[i]));
            }
        }

        private void OnParamValueChanged(SceneBaseParamModel param)
        {
            NotifyPropertyChanged(nameof(WasModified));
            NotifyPropertyChanged(nameof(Colors));
        }

        /// <summary>
        /// A legacy scene has three parameters: its colours, the transition speed (in
        /// milliseconds) and the duration. A pro scene has those of its schema, each with the
        /// scene's value or else the schema's default.
        /// </summary>
        private static IEnumerable<SceneBaseParamModel> CreateParameters(LightStripSceneBase scene)
        {
            if (scene is LightStripScene legacyScene)
            {
                yield return new SceneColorListParamModel(
                    new SceneParameter { Name = "colors", Type = SceneParameterType.ColorList, Min = 1, Max = 6 },
                    new ColorListParamValue { Value = legacyScene.Colors });
                yield return new SceneIntEnumParamModel(
                    new SceneParameter { Name = "transition_speed", Type = SceneParameterType.IntEnum },
                    new IntParamValue { Value = TransitionSpeedConverter.ToMilliseconds(legacyScene.TransitionSpeed) });
                yield return new SceneIntParamModel(
                    new SceneParameter { Name = "duration", Type = SceneParameterType.Int, Min = 0 },
                    new IntParamValue { Value = legacyScene.DurationMs });
                yield break;
            }

            var proScene = scene as LightStripScenePro;
            var schema = App.AppSettings.ScenesFileManager.GetDeviceSceneSchema(scene.SchemaId) as LightStripSceneProSchema;
            if (proScene == null || schema == null)
            {
                yield break;
            }

            foreach (var sceneParam in schema.Parameters)
            {
                var value = proScene.Parameters.FirstOrDefault(v => v.Name == sceneParam.Name) ?? sceneParam.Default;
                SceneBaseParamModel param = sceneParam.Type switch
                {
                    SceneParameterType.ColorList => new SceneColorListParamModel(sceneParam, value as ColorListParamValue ?? new ColorListParamValue()),
                    SceneParameterType.Color => new SceneColorParamModel(sceneParam, value as ColorParamValue),
                    SceneParameterType.IntEnum => new SceneIntEnumParamModel(sceneParam, value as IntParamValue),
                    SceneParameterType.Int => new SceneIntParamModel(sceneParam, value as IntParamValue),
                    SceneParameterType.Hint => new SceneHintParamModel(sceneParam),
                    SceneParameterType.String => new SceneStringParamModel(sceneParam, value as StringParamValue),
                    SceneParameterType.IntList => new SceneIntListParamModel(sceneParam, value as IntListParamValue),
                    _ => null,
                };
                if (param != null)
                {
                    yield return param;
                }
            }
        }

        /// <summary>
        /// A copy that later edits of the value do not reach: lists are copied, colours cloned.
        /// </summary>
        private static object Snapshot(object value) => value switch
        {
            IEnumerable<FavoriteColor> colors => colors.Select(c => c.Clone<FavoriteColor>()).ToList(),
            IEnumerable<int> ints => ints.ToList(),
            FavoriteColor color => color.Clone<FavoriteColor>(),
            _ => value,
        };

        private static bool SameValue(object value, object initialValue)
        {
            if (value is IEnumerable list && initialValue is IEnumerable initialList && value is not string)
            {
                return list.Cast<object>().SequenceEqual(initialList.Cast<object>());
            }
            return Equals(value, initialValue);
        }
    }
}
