using ControlCenter.Configuration;
using ControlCenter.Models;
using Obvoto.BaseClasses.WPF;
using System;
using System.Linq;
using System.Windows.Input;

namespace ControlCenter.ViewModels
{
    /// <summary>
    /// The colours and scenes tabs: they work through the accessory's SceneManager.
    /// </summary>
    public partial class DeviceSettingsViewModel
    {
        private const SceneOptions ColorFromUi = SceneOptions.FromUi | SceneOptions.ForColor;
        private const SceneOptions SceneFromUi = SceneOptions.FromUi | SceneOptions.ForScene;

        private SceneManager SceneManager => Device.HasLights ? Device.Lights.SceneManager : null;

        partial void InitializeSceneCommands()
        {
            DuplicateSceneCommand = new RelayCommand<(string, string)>(OnDuplicateScene);
            DeleteSceneCommand = new RelayCommand(() => DeleteScene());
            RearrangeFavoriteColorsCommand = new RelayCommand<(int, int)>(i => SceneManager?.RearrangeFavoriteColor(i.Item1, i.Item2));
            RearrangeScenesCommand = new RelayCommand<(int, int)>(i => SceneManager?.RearrangeScene(i.Item1, i.Item2));
            highlightedScene = SceneManager?.ActiveScene;
        }

        partial void OnLightsValueChanged(string propertyName)
        {
            NotifyPropertyChanged(nameof(SelectedColor));
            NotifyPropertyChanged(nameof(ColorBrightness));
        }

        #region colors tab

        /// <summary>
        /// The colour the accessory shows. A colour picked here keeps the current brightness.
        /// </summary>
        public FavoriteColor SelectedColor
        {
            get => SceneManager?.ActiveColor ?? (Device.HasLights
                ? new FavoriteColor { Hue = (int)Math.Round(Device.Lights.Hue), Saturation = (int)Math.Round(Device.Lights.Saturation), Brightness = Device.Lights.Brightness }
                : null);
            set
            {
                if (value != null && IsUIInitialized)
                {
                    var color = new FavoriteColor { Hue = value.Hue, Saturation = value.Saturation, Brightness = (int)Math.Round(ColorBrightness) };
                    SceneManager?.SetActiveColorOnDeviceThrottled(color, ColorFromUi);
                }
            }
        }

        public double ColorBrightness
        {
            get => Device.HasLights ? Device.Lights.Brightness : 0;
            set
            {
                if (IsUIInitialized && Device.HasLights)
                {
                    _ = Device.Lights.SetBrightnessAsync((int)Math.Round(value));
                }
            }
        }

        /// <summary>
        /// White (the temperature strip) or RGB (the colour field) is the accessory's chosen mode;
        /// it is kept with the accessory's settings.
        /// </summary>
        public bool IsTemperatureColorSelected
        {
            get => Device.DeviceInfo.LightStripIsTemperatureColorSelected;
            set
            {
                if (Device.DeviceInfo.LightStripIsTemperatureColorSelected != value)
                {
                    Device.DeviceInfo.LightStripIsTemperatureColorSelected = value;
                    App.AppSettings.SaveSettings();
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsRgbColorSelected));
                }
            }
        }

        public bool IsRgbColorSelected
        {
            get => !IsTemperatureColorSelected;
            set => IsTemperatureColorSelected = !value;
        }

        private FavoriteColor selectedFavoriteColor;

        /// <summary>
        /// Choosing a favourite shows it on the accessory.
        /// </summary>
        public FavoriteColor SelectedFavoriteColor
        {
            get => selectedFavoriteColor;
            set
            {
                if (SetProperty(ref selectedFavoriteColor, value) && value != null && IsUIInitialized)
                {
                    SceneManager?.SetActiveColorOnDeviceThrottled(value, ColorFromUi);
                }
            }
        }

        /// <summary>
        /// The accessory's colour as a colour parameter, for the colour popover of the colours tab.
        /// </summary>
        public SceneColorParamModel CreateColorEdit()
        {
            return new SceneColorParamModel(new SceneParameter { Type = SceneParameterType.Color }, new ColorParamValue { Value = SelectedColor ?? FavoriteColor.Default() });
        }

        /// <summary>
        /// The colour popover closed: a kept colour is shown on the accessory.
        /// </summary>
        public void EndColorEdit(SceneColorParamModel edit, bool keep)
        {
            if (keep && IsUIInitialized)
            {
                SceneManager?.SetActiveColorOnDeviceThrottled(edit.Color, ColorFromUi);
            }
        }

        /// <summary>
        /// Parameter (dragged index, target index), as DragAndDropListBox gives it.
        /// </summary>
        public ICommand RearrangeFavoriteColorsCommand { get; private set; }

        #endregion

        #region scenes tab

        private LightStripSceneModel highlightedScene;

        /// <summary>
        /// The scene chosen in the list: the one that copy, delete, the colour popover and the AI
        /// generator work on. Choosing it plays it on the accessory; the active scene is the one
        /// chosen when the window opens.
        /// </summary>
        public LightStripSceneModel HighlightedScene
        {
            get => highlightedScene;
            set
            {
                if (SetProperty(ref highlightedScene, value) && value != null && IsUIInitialized)
                {
                    SceneManager?.SetActiveSceneOnDeviceThrottled(value, SceneFromUi);
                }
            }
        }

        /// <summary>
        /// Choosing a scene type in the dropdown adds a scene of that type and chooses it.
        /// </summary>
        public LightStripSceneSchemaModel SelectedSchema
        {
            get => null;
            set
            {
                if (value != null && SceneManager != null)
                {
                    Highlight(SceneManager.AddScene(value.Id, SceneFromUi));
                }
                NotifyPropertyChanged();
            }
        }

        public ICommand RearrangeScenesCommand { get; private set; }

        /// <summary>
        /// Parameter (scene id, device id) of the scene to copy, as the clipboard holds them.
        /// </summary>
        public ICommand DuplicateSceneCommand { get; private set; }

        public ICommand DeleteSceneCommand { get; private set; }

        private void OnDuplicateScene((string sceneId, string deviceId) scene)
        {
            if (scene.sceneId != null && SceneManager != null)
            {
                Highlight(SceneManager.PasteScene(scene.sceneId, scene.deviceId, false, SceneFromUi));
            }
        }

        private void DeleteScene()
        {
            if (HighlightedScene != null && SceneManager != null)
            {
                SceneManager.DeleteScene(HighlightedScene, SceneFromUi);
                HighlightedScene = null;
            }
        }

        private void Highlight(string sceneId)
        {
            if (sceneId != null)
            {
                HighlightedScene = SceneManager.WithCollectionLock(m => m.Scenes.FirstOrDefault(s => s.Id == sceneId));
            }
        }

        /// <summary>
        /// The Delete key deletes the highlighted scene on the scenes tab and the chosen favourite
        /// colour on the colours tab.
        /// </summary>
        public void DeleteKeyPressed()
        {
            if (SelectedTabIndex == (int)DeviceSettingsTab.Scenes)
            {
                DeleteScene();
            }
            else if (SelectedTabIndex == (int)DeviceSettingsTab.Colors && SelectedFavoriteColor != null)
            {
                SceneManager?.DeleteFavoriteColor(SelectedFavoriteColor);
                SelectedFavoriteColor = null;
            }
        }

        /// <summary>
        /// An edit of the highlighted scene's colours ended (popover, AI generator): a kept change
        /// is saved and shown on the accessory, a dismissed one is undone.
        /// </summary>
        public void EndSceneEdit(bool keep)
        {
            var scene = HighlightedScene;
            if (scene == null || !scene.WasModified)
            {
                return;
            }
            if (keep)
            {
                SceneManager?.SetActiveSceneOnDeviceThrottled(scene, SceneFromUi);
            }
            else
            {
                scene.DiscardChanges();
            }
        }

        #endregion
    }
}
