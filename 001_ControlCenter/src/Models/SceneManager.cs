using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using BaseClasses;
using ControlCenter.Configuration;
using ControlCenter.Helper;
using ControlCenter.Helper.Utils;
using Obvoto.BaseClasses;
using Obvoto.BaseClasses.Localization;

namespace ControlCenter.Models
{
    public class SceneManager
    {
        public ObservableCollection<FavoriteColor> FavoriteColors { get; } = new ObservableCollection<FavoriteColor>();
        public ObservableCollection<LightStripSceneSchemaModel> Schemas { get; } = new ObservableCollection<LightStripSceneSchemaModel>();
        public ObservableCollection<LightStripSceneModel> Scenes { get; } = new ObservableCollection<LightStripSceneModel>();

        public ChangingEventArgs LastChangingArgs { get; private set; }

        public FavoriteColor ActiveColor { get; private set; }
        public ICollectionView FavoriteScenes { get; private set; }
        public LightStripSceneModel ActiveScene { get; private set; }

        public bool IsCurrentlyChanging { get; private set; }
        public bool IsCurrentlyChangingProScene { get; private set; }
        public bool AreChangesToActiveSceneAllowed { get; set; }

        public event EventHandler<SceneOptions> Changed;
        public event EventHandler<ChangingEventArgs> Changing;

        private readonly WiFiAccessoryRequestsLights _lights;
        private readonly object _lock = new object();
        private readonly AsyncMutex _setterMutex = new AsyncMutex();

        private ScenesFileManager FileManager => App.AppSettings.ScenesFileManager;

        public SceneManager(WiFiAccessoryRequestsLights lights)
        {
            _lights = lights;

            // Without a WPF application (the tests under Mono) the lists get no view.
            if (Application.Current != null)
            {
                SetUpViews();
            }
        }

        private void SetUpViews()
        {
            // Collection synchronization and the collection view are set up on the UI thread,
            // because WPF binds views to the dispatcher they are created on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(FavoriteColors, _lock);
                BindingOperations.EnableCollectionSynchronization(Scenes, _lock);
                BindingOperations.EnableCollectionSynchronization(Schemas, _lock);

                FavoriteScenes = new ListCollectionView(Scenes);
                BindingOperations.EnableCollectionSynchronization(FavoriteScenes, _lock);
                // FavoriteScenes shows only the first six entries of Scenes, in their current
                // order. The filter reads Scenes under the same lock that guards writes from other
                // threads.
                FavoriteScenes.Filter = s => WithCollectionLock(m => m.Scenes.IndexOf(s as LightStripSceneModel) < 6);
            });
        }

        public void Initialize()
        {
            // SetupFromDisk runs first, so the lists loaded below already contain the default
            // colour and the repaired scene ids.
            SetupFromDisk();

            var device = GetDeviceInfo();
            if (device == null)
            {
                return;
            }

            lock (_lock)
            {
                if (_lights.HasColors)
                {
                    FavoriteColors.Clear();
                    FavoriteColors.AddRange(device.FavoriteColors);
                }

                if (_lights.HasScenes)
                {
                    Scenes.Clear();
                    foreach (var sceneId in device.SceneIds)
                    {
                        // Ids whose scene file cannot be found are skipped and get no model.
                        var scene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, sceneId);
                        if (scene != null)
                        {
                            var newScene = LightStripSceneModel.CreateFromSaved(scene);
                            newScene.SceneNameChanged += OnSceneNameChanged;
                            Scenes.Add(newScene);
                        }
                    }

                    Schemas.Clear();
                    // Schemas are listed in DisplayName order.
                    var allSchemas = FileManager.GetDeviceSceneSchemas(_lights.HasProScenes)
                        .Select(s => new LightStripSceneSchemaModel { Id = s.Id, Name = s.Name, Icon = s.Icon })
                        .OrderBy(s => s.DisplayName);
                    Schemas.AddRange(allSchemas);
                }
            }
        }

        /// <summary>
        /// The incoming scene is stored or updated first. The instance held in Scenes is then
        /// looked up by Id, because the model overload rejects scenes that are not in Scenes.
        /// </summary>
        public async Task<bool> SetActiveSceneAsync(LightStripSceneBase newScene, bool applyOnDevice, SceneOptions options)
        {
            AddOrUpdateScene(newScene, options);

            var newSceneModel = WithCollectionLock(m => m.Scenes.FirstOrDefault(s => s.Id == newScene?.Id));
            return newSceneModel != null && await SetActiveSceneAsync(newSceneModel, applyOnDevice, options);
        }

        public void SetActiveSceneOnDeviceThrottled(LightStripSceneModel newScene, SceneOptions options)
        {
            // Throttled calls always write to the device. The scene and colour paths use different
            // throttle intervals.
            ActionHelper.ExecuteAsync(
                t => SetActiveSceneOnDevice(t),
                (newScene, true, options),
                TimeSpan.FromMilliseconds(Globals.SceneThrottlingMs),
                Globals.LightsThrottlingIntermediateSteps);
        }

        private async Task SetActiveSceneOnDevice((LightStripSceneModel scene, bool applyOnDevice, SceneOptions options) tuple)
        {
            await SetActiveSceneAsync(tuple.scene, tuple.applyOnDevice, tuple.options);
        }

        public async Task<bool> SetActiveSceneAsync(LightStripSceneModel newScene, bool applyOnDevice, SceneOptions options)
        {
            if (!IsCompatibleScene(newScene))
            {
                return false;
            }

            bool hasChanged = false;
            using (await LockGuard.LockAsync(_setterMutex))
            {
                LightStripSceneModel oldScene = ActiveScene;

                IsCurrentlyChanging = true;
                IsCurrentlyChangingProScene = !newScene.IsLegacyScene;
                EnsureParameter(ref options, SceneOptions.ForScene);

                var sceneHasChanged = newScene != oldScene;
                // Re-selecting the active scene counts as a change only if it was modified and
                // either edits to the active scene are allowed or it is being written to the
                // device.
                var sceneWasModifiedAndChangesForSceneAreAllowedOrMustBeApplied = newScene.WasModified && (newScene == ActiveScene && AreChangesToActiveSceneAllowed || applyOnDevice);
                hasChanged = sceneHasChanged || sceneWasModifiedAndChangesForSceneAreAllowedOrMustBeApplied;
                if (hasChanged)
                {
                    RaiseChanging(options, newScene);
                    if (applyOnDevice)
                    {
                        await SetSceneOnDeviceAsync(newScene);

                        // RefreshInitialState runs only after the scene has been sent to the
                        // device.
                        newScene.RefreshInitialState();
                    }
                }

                // IsActive is switched inside the mutex. ActiveScene, ActiveColor and Changed are
                // only updated afterwards, and only if something changed.
                if (sceneHasChanged && oldScene != null)
                {
                    oldScene.IsActive = false;
                }

                newScene.IsActive = true;
                IsCurrentlyChanging = false;
                IsCurrentlyChangingProScene = false;
            }

            if (hasChanged)
            {
                // After a change, at most one of ActiveColor and ActiveScene is set.
                ActiveColor = null;
                ActiveScene = newScene;
                Changed?.Invoke(this, options);
                Analytics.Instance.SendEvent_SceneChanged(_lights.Parent, newScene, ToOrigin(options));
            }

            return hasChanged;
        }

        public void SetActiveColorOnDeviceThrottled(FavoriteColor newColor, SceneOptions options)
        {
            ActionHelper.ExecuteAsync(
                t => SetActiveColorAsync(t),
                (newColor, true, options),
                TimeSpan.FromMilliseconds(Globals.LightsThrottlingMs),
                Globals.LightsThrottlingIntermediateSteps);
        }

        private async Task SetActiveColorAsync((FavoriteColor color, bool applyOnDevice, SceneOptions options) tuple)
        {
            await SetActiveColorAsync(tuple.color, tuple.applyOnDevice, tuple.options);
        }

        public async Task<bool> SetActiveColorAsync(FavoriteColor newColor, bool applyOnDevice, SceneOptions options)
        {
            if (newColor == null)
            {
                return false;
            }

            var hasChanged = false;
            using (await LockGuard.LockAsync(_setterMutex))
            {
                IsCurrentlyChanging = true;
                EnsureParameter(ref options, SceneOptions.ForColor);

                var oldColor = ActiveColor;
                if (newColor == null)
                {
                    applyOnDevice = false;
                }

                hasChanged = oldColor != newColor;
                if (hasChanged)
                {
                    RaiseChanging(options, newColor);
                    if (applyOnDevice)
                    {
                        await SetColorOnDeviceAsync(newColor);
                    }
                }
                IsCurrentlyChanging = false;
            }

            if (hasChanged)
            {
                if (ActiveScene != null)
                {
                    ActiveScene.IsActive = false;
                }
                ActiveScene = null;
                ActiveColor = newColor;
                Changed?.Invoke(this, options);
                Analytics.Instance.SendEvent_ColorChanged(_lights.Parent, newColor, ToOrigin(options));
            }

            return hasChanged;
        }

        private bool HasActiveNonProScene => (ActiveScene != null) && ActiveScene.IsLegacyScene;
        private bool HasActiveColor => ActiveColor != null;

        /// <summary>
        /// Brightness can follow the device only for a legacy scene or a plain colour.
        /// </summary>
        public bool CanUpdateBrightness => HasActiveNonProScene || HasActiveColor;

        public async Task TryUpdateBrightness(SceneOptions options)
        {
            EnsureParameter(ref options, SceneOptions.ForBrightness);

            // The active legacy scene is sent again; SetNonProSceneOnDeviceAsync picks up the
            // current device brightness.
            if (HasActiveNonProScene)
            {
                // Update active scene with a new brightness value
                RaiseChanging(options);
                using (await LockGuard.LockAsync(_setterMutex))
                {
                    await SetSceneOnDeviceAsync(ActiveScene);
                }
                Changed?.Invoke(this, options);
            }
            else if (HasActiveColor)
            {
                // Update active color with a new brightness value
                var newColor = new FavoriteColor
                {
                    Brightness = _lights.Brightness,
                    Hue = ActiveColor.Hue,
                    Saturation = ActiveColor.Saturation
                };
                // A new colour instance is built from the current brightness, so ActiveColor
                // becomes this instance rather than the entry in FavoriteColors.
                await SetActiveColorAsync(newColor, true, options);
            }
        }

        /// <summary>
        /// On/off changes are forwarded only while a legacy scene is active.
        /// </summary>
        public bool CanUpdateIsOn => HasActiveNonProScene;

        public async Task TryUpdateIsOn(SceneOptions options)
        {
            if (CanUpdateIsOn)
            {
                EnsureParameter(ref options, SceneOptions.ForIsOn);

                RaiseChanging(options);
                using (await LockGuard.LockAsync(_setterMutex))
                {
                    await SetSceneOnDeviceAsync(ActiveScene);
                }
                Changed?.Invoke(this, options);
            }
        }

        public void DeleteScene(LightStripSceneModel scene, SceneOptions options)
        {
            if (!IsCompatibleScene(scene))
            {
                return;
            }
            scene.IsEditingSceneName = false;

            var sceneToDelete = FileManager.GetDeviceScene(_lights.Parent.UniqueID, scene.Id);
            if (sceneToDelete == null)
            {
                return;
            }

            // The id is removed from settings and the scene file is deleted before the model
            // leaves Scenes. Settings and scene files are saved afterwards.
            var device = GetDeviceInfo();
            device.SceneIds.Remove(sceneToDelete.Id);
            FileManager.DeleteScene(sceneToDelete);
            lock (_lock)
            {
                scene.SceneNameChanged -= OnSceneNameChanged;
                Scenes.Remove(scene);
            }
            App.AppSettings.SaveSettings();
            FileManager.SaveScenes();

            // Deleting the active scene falls back to the first favourite colour, or to the
            // default colour when there are none. This call is not awaited.
            if (ActiveScene == scene)
            {
                var defaultColor = FavoriteColors.FirstOrDefault() ?? FavoriteColor.Default();
                SetActiveColorAsync(defaultColor, true, options);
            }
        }

        public void ResetScene(LightStripSceneModel scene, SceneOptions options)
        {
            if (!IsCompatibleScene(scene) || !scene.CanBeReset)
            {
                return;
            }

            // The stored scene object is kept and overwritten from a fresh schema instance. Name
            // and Id are carried over, so the reset scene stays in the same place in the list.
            var storedScene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, scene.Id);
            var resetScene = LightStripSceneFactory.CreateFromSchema(FileManager.GetDeviceSceneSchema(scene.SchemaId), _lights.Parent.UniqueID, null);
            resetScene.Name = scene.Name;
            resetScene.Id = scene.Id;
            storedScene.CopyFromDevice(resetScene);
            FileManager.SaveScenes();

            if (ActiveScene == scene)
            {
                // Active scene gets set right away
                scene.CopyFrom(storedScene, true);
                // Don't await. Causes issues because PUT returns after POST in WiFi remote library.
                SetActiveSceneAsync(scene, true, options);
            }
            else
            {
                // Inactive scene does not get set right away. Changes are copied over in case the user decides to select it.
                scene.CopyFrom(storedScene, false);
            }
        }

        public string PasteScene(string sceneId, string deviceId, bool overwriteExistingSceneSettings, SceneOptions options)
        {
            var copiedScene = FileManager.GetDeviceScene(deviceId, sceneId);
            if (!IsCompatibleScene(copiedScene))
            {
                return null;
            }

            var currentScene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, sceneId);
            if (overwriteExistingSceneSettings && currentScene != null)
            {
                currentScene = currentScene.Duplicate();
                currentScene.CopyFromDevice(copiedScene);
                currentScene.LightStripDeviceUniqueID = _lights.Parent.UniqueID;
            }
            else
            {
                // A paste from the same device gets a new Guid and a "copy" name so it does not
                // clash with its source. A paste from another device keeps the source Id.
                currentScene = copiedScene.Duplicate();
                currentScene.LightStripDeviceUniqueID = _lights.Parent.UniqueID;
                if (deviceId == _lights.Parent.UniqueID)
                {
                    currentScene.Id = Guid.NewGuid().ToString();
                    currentScene.Name = string.Format(Loc.GetString("DeviceSettingsWindowSceneCopyPlaceholder"), copiedScene.Name);
                }
            }

            // If the resulting Id already exists, AddOrUpdateScene takes its update path instead
            // of adding.
            AddOrUpdateScene(currentScene, options);
            return currentScene.Id;
        }

        public void DeleteFavoriteColor(FavoriteColor color)
        {
            if (color == null)
            {
                return;
            }

            var device = GetDeviceInfo();
            if (!device.FavoriteColors.Contains(color))
            {
                return;
            }

            device.FavoriteColors.Remove(color);
            lock (_lock) { FavoriteColors.Remove(color); }
            App.AppSettings.SaveSettings();
        }

        public void AddFavoriteColor(FavoriteColor color)
        {
            // At most six favourite colours are kept, matching the six entries shown in
            // FavoriteScenes. Duplicates are rejected through Contains.
            if (color == null || FavoriteColors.Count >= 6)
            {
                return;
            }

            var device = GetDeviceInfo();
            if (device.FavoriteColors.Contains(color))
            {
                return;
            }

            device.FavoriteColors.Add(color);
            lock (_lock) { FavoriteColors.Add(color); }
            App.AppSettings.SaveSettings();
        }

        public void RearrangeFavoriteColor(int sourceIndex, int targetIndex)
        {
            var device = GetDeviceInfo();
            lock (_lock)
            {
                // Bounds are checked against FavoriteColors, and the same move is then applied to
                // the device's stored list.
                if (sourceIndex > FavoriteColors.Count - 1 || targetIndex > FavoriteColors.Count - 1)
                {
                    return;
                }
                var movedColor = device.FavoriteColors[sourceIndex];
                device.FavoriteColors.RemoveAt(sourceIndex);
                device.FavoriteColors.Insert(targetIndex, movedColor);
                FavoriteColors.Move(sourceIndex, targetIndex);
            }
            App.AppSettings.SaveSettings();
        }

        public void RearrangeScene(int sourceIndex, int targetIndex)
        {
            var device = GetDeviceInfo();
            lock (_lock)
            {
                if (sourceIndex > Scenes.Count - 1 || targetIndex > Scenes.Count - 1)
                {
                    return;
                }
                var id = Scenes[sourceIndex].Id;
                var ids = device.SceneIds;
                // Scenes indexes are applied to SceneIds as well, so both lists are assumed to
                // hold the same order. Moving forward inserts one slot past the target and then
                // removes the source, which has not shifted. Example: [A,B,C,D], 0→2: insert A at
                // 3 gives [A,B,C,A,D]; removing index 0 gives [B,C,A,D], the same result as
                // Scenes.Move(0, 2).
                if (sourceIndex < targetIndex) {
                    ids.Insert(targetIndex + 1, id);
                    ids.RemoveAt(sourceIndex);
                } else {
                    // Moving backward, the insert at the target shifts the source one slot right,
                    // so the remove uses sourceIndex + 1. Example: [A,B,C,D], 3→1: insert D at 1
                    // gives [A,D,B,C,D]; removing index 4 gives [A,D,B,C]. When source equals
                    // target this inserts and removes the same id, so nothing changes.
                    var removeIndex = sourceIndex + 1;
                    // After the insert the list holds Count + 1 items, so removeIndex must stay
                    // below that.
                    if (ids.Count + 1 > removeIndex)
                    {
                        ids.Insert(targetIndex, id);
                        ids.RemoveAt(removeIndex);
                    }
                }
                Scenes.Move(sourceIndex, targetIndex);
            }
            App.AppSettings.SaveSettings();
        }

        public void AddOrUpdateScene(LightStripSceneBase scene, SceneOptions options)
        {
            if (!IsCompatibleScene(scene))
            {
                return;
            }

            var saveScenes = false;
            var existingScene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, scene.Id);
            var existingSceneModel = WithCollectionLock(s => s.Scenes.FirstOrDefault(a => a.Id == scene.Id));

            if (existingScene == null)
            {
                // Add scene
                saveScenes = true;
                // A new scene is appended to the device's id list and to Scenes. Settings are
                // saved before the scene file is added and written.
                GetDeviceInfo().SceneIds.Add(scene.Id);

                lock (_lock)
                {
                    var newSceneModel = LightStripSceneModel.CreateFromSaved(scene);
                    newSceneModel.SceneNameChanged += OnSceneNameChanged;
                    Scenes.Add(newSceneModel);
                }

                App.AppSettings.SaveSettings();
                FileManager.AddScene(scene);
            }
            else
            {
                // Update scene
                if (existingScene != scene)
                {
                    // The isModifiedAndAllowedCheck ensures this:
                    // - we don't update scene settings while changing schemas
                    // - the scene is NOT updated in mid-session, once the user selects ANOTHER scene throughout the "Scene Editor"
                    bool isModifiedAndAllowedCheck = (ActiveScene != existingSceneModel || AreChangesToActiveSceneAllowed) && existingSceneModel?.WasModified == false;
                    // A null existingSceneModel makes the WasModified check false, so a scene with
                    // no model in Scenes is never updated here.
                    if (isModifiedAndAllowedCheck)
                    {
                        saveScenes = true;
                        RaiseChanging(options, existingSceneModel);

                        existingScene.CopyFromDevice(scene);
                        existingSceneModel.CopyFrom(scene, false);

                        Changed?.Invoke(this, options);
                    }
                }
            }

            if (saveScenes)
            {
                FileManager.SaveScenes();
            }
        }

        public string AddScene(string schemaId, SceneOptions options)
        {
            var schema = FileManager.GetDeviceSceneSchema(schemaId);
            if (schema == null)
            {
                return null;
            }

            var newScene = LightStripSceneFactory.CreateFromSchema(schema, _lights.Parent.UniqueID, string.Empty);
            AddOrUpdateScene(newScene, options);
            return newScene.Id;
        }

        public void DiscardSceneChanges()
        {
            lock (_lock)
            {
                foreach (var scene in Scenes)
                {
                    scene.DiscardChanges();
                }
            }
        }

        /// <summary>
        /// The action runs while holding the lock that guards all three collections and the view
        /// filter.
        /// </summary>
        public T WithCollectionLock<T>(Func<SceneManager, T> action)
        {
            lock (_lock)
            {
                return action(this);
            }
        }

        private void SetupFromDisk()
        {
            bool saveSettings = false;

            var device = GetDeviceInfo();
            if (device == null)
            {
                return;
            }

            // An empty GeneratedSceneIds marks a device that has never been set up, so the default
            // colour is added only on first setup, and only when it is missing.
            if (_lights.HasColors && device.GeneratedSceneIds.Count == 0 && !device.FavoriteColors.Contains(FavoriteColor.Default()))
            {
                // add default color on first setup
                device.FavoriteColors.Add(FavoriteColor.Default());
                saveSettings = true;
            }

            if (_lights.HasScenes)
            {
                // Distinct drops duplicate ids before the list is repaired and compared against
                // the stored one.
                var newSceneIds = device.SceneIds.Distinct().ToList();

                var saveScenes = false;
                // Built-in scenes are generated once per schema. An id stays in GeneratedSceneIds
                // after the user deletes the scene, so a deleted built-in scene is never
                // re-created on a later start. The fallback schema is never added this way.
                var builtInSceneIds = FileManager.GetDeviceSceneSchemas(_lights.HasProScenes)
                    .Where(s => s.Id != "com.elmetec.cc.scene.fallback")
                    .Where(s => !device.GeneratedSceneIds.Contains(s.Id))
                    .Where(s => !newSceneIds.Contains(s.Id))
                    .OrderBy(s => s.DisplayName)
                    .Select(s => s.Id)
                    .ToArray();

                if (builtInSceneIds.Length != 0)
                {
                    device.GeneratedSceneIds.UnionWith(builtInSceneIds);
                    newSceneIds.AddRange(builtInSceneIds);
                    saveSettings = true;
                }

                // The loop walks a copy, because ids without a scene or schema are removed from
                // newSceneIds while it runs.
                foreach (var id in newSceneIds.ToArray())
                {
                    var scene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, id);
                    // With no scene file, the id itself is looked up as a schema id. This lets a
                    // newly generated built-in id get its scene created from its schema.
                    var schema = FileManager.GetDeviceSceneSchema(scene?.SchemaId ?? id);

                    if (scene == null || schema == null)
                    {
                        // Only a missing scene file is rebuilt from its schema. A scene whose
                        // schema cannot be found loses its id.
                        if (schema != null)
                        {
                            FileManager.AddScene(LightStripSceneFactory.CreateFromSchema(schema, _lights.Parent.UniqueID, null));
                            saveScenes = true;
                        }
                        else
                        {
                            string message = $"Scene ID {id} @ {_lights.Parent.UniqueID} has no scene and schema file - scene ID will be removed";
                            App.TraceLine(TraceLevel.Warning, message);
                            newSceneIds.Remove(id);
                            saveSettings = true;
                        }
                    }
                }

                // Settings are only rewritten when the repaired id list differs from the stored
                // one.
                if (!newSceneIds.SequenceEqual(device.SceneIds))
                {
                    device.SceneIds = newSceneIds;
                    saveSettings = true;
                }

                if (saveScenes)
                {
                    FileManager.SaveScenes();
                }
            }

            if (saveSettings)
            {
                App.AppSettings.SaveSettings();
            }
        }

        private void OnSceneNameChanged(LightStripSceneModel scene)
        {
            var existingScene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, scene.Id);
            if (existingScene != null)
            {
                existingScene.Name = scene.Name;
                FileManager.SaveScenes();
            }

            // Renaming the active scene sends it again, because a legacy scene carries its name to
            // the device. The call is not awaited.
            if (scene == ActiveScene)
            {
                SetActiveSceneAsync(scene, true, SceneOptions.FromUi | SceneOptions.ForScene);
            }
        }

        /// <summary>
        /// A model is compatible only while it is still in Scenes and the device supports its kind
        /// of scene (legacy or pro).
        /// </summary>
        private bool IsCompatibleScene(LightStripSceneModel newScene)
        {
            if (newScene == null)
            {
                return false;
            }

            lock (_lock)
            {
                if (!Scenes.Contains(newScene))
                {
                    return false;
                }
            }

            return newScene.IsLegacyScene && _lights.HasNonProScenes || !newScene.IsLegacyScene && _lights.HasProScenes;
        }

        /// <summary>
        /// The base overload checks only the concrete scene type against the device's capabilities,
        /// not membership in Scenes.
        /// </summary>
        private bool IsCompatibleScene(LightStripSceneBase newScene)
        {
            if (newScene == null)
            {
                return false;
            }

            return (newScene is LightStripScene) && _lights.HasNonProScenes || (newScene is LightStripScenePro) && _lights.HasProScenes;
        }

        /// <summary>
        /// The UI model is copied into the stored scene and saved before anything is sent. A pro
        /// scene whose schema is not a pro schema is not sent.
        /// </summary>
        private async Task SetSceneOnDeviceAsync(LightStripSceneModel scene)
        {
            var deviceScene = FileManager.GetDeviceScene(_lights.Parent.UniqueID, scene.Id);
            deviceScene.CopyFromUI(scene);
            FileManager.SaveScenes();

            if (deviceScene is LightStripScene nonProScene)
            {
                // Old internal scenes, no pro devices
                await SetNonProSceneOnDeviceAsync(nonProScene);
            }
            else if (deviceScene is LightStripScenePro proScene)
            {
                // New type of scene, expressed in binary
                var schema = FileManager.GetDeviceSceneSchema(deviceScene.SchemaId) as LightStripSceneProSchema;
                if (schema != null)
                {
                    var ledCount = _lights.Parent.Common.AccessoryInfo.LedCount;
                    // The pro scene is generated for the current power state, brightness and the
                    // accessory's LED count.
                    var generatedScene = ProSceneGenerator.GenerateScene(schema, proScene, _lights.IsOn, _lights.Brightness, ledCount);
                    await _lights.SetSceneValues(generatedScene);
                }
            }
        }

        /// <summary>
        /// A plain colour is sent as one light value, with no scene elements.
        /// </summary>
        private async Task SetColorOnDeviceAsync(FavoriteColor favoriteColor)
        {
            var lightsValues = new WiFiAccessoryLightsValues
            {
                NumberOfLights = 1,
                Values = new[]
                {
                    new WiFiAccessoryLightsValue
                    {
                        Hue = Convert.ToDouble(favoriteColor.Hue),
                        Saturation = Convert.ToDouble(favoriteColor.Saturation),
                        Brightness = Convert.ToDouble(favoriteColor.Brightness),
                    }
                }
            };

            await _lights.SetSceneColorValues(lightsValues);
        }

        private async Task SetNonProSceneOnDeviceAsync(LightStripScene newScene)
        {
            var lightsValues = new WiFiAccessoryLightsValues
            {
                NumberOfLights = 1,
                Values = new[]
                {
                    new WiFiAccessoryLightsValue
                    {
                        // Each colour becomes one scene element, and every element shares the
                        // scene's duration and transition.
                        NumberOfSceneElements = newScene.Colors.Count(),
                        Id = newScene.Id,
                        Name = newScene.Name,
                        Brightness = _lights.Brightness,
                        On = _lights.IsOn ? 1 : 0,
                        SceneElements = new WiFiAccessoryLightsSceneElement[newScene.Colors.Count()]
                    }
                }
            };

            for (var i = 0; i < newScene.Colors.Count(); i++)
            {
                var hsb = newScene.Colors[i];
                lightsValues.Values[0].SceneElements[i] = new WiFiAccessoryLightsSceneElement
                {
                    Brightness = Convert.ToDouble(hsb.Brightness),
                    Hue = Convert.ToDouble(hsb.Hue),
                    Saturation = Convert.ToDouble(hsb.Saturation),
                    DurationMs = newScene.DurationMs,
                    TransitionMs = TransitionSpeedConverter.ToMilliseconds(newScene.TransitionSpeed)
                };
            }

            await _lights.SetSceneColorValues(lightsValues);
        }

        /// <summary>
        /// This returns null when no accessory in the settings has this device's UniqueID.
        /// </summary>
        private DeviceInfo GetDeviceInfo() => App.AppSettings.Application_Accessories.FirstOrDefault(d => d.UniqueID == _lights.Parent.UniqueID);

        private static Origin ToOrigin(SceneOptions options)
            => options.HasFlag(SceneOptions.FromWebSocket) ? Origin.WebSocket : options.HasFlag(SceneOptions.FromDevice) ? Origin.Device : Origin.UI;

        /// <summary>
        /// Options that already name a target (brightness, on/off, colour or scene) are kept as
        /// they are. Otherwise the fallback is added. Example: FromUi becomes FromUi | ForScene.
        /// </summary>
        private static void EnsureParameter(ref SceneOptions options, SceneOptions fallback)
        {
            var flags = SceneOptions.ForBrightness | SceneOptions.ForIsOn | SceneOptions.ForColor | SceneOptions.ForScene;
            if ((flags & options) != 0)
            {
                return;
            }
            options |= fallback;
        }

        private void RaiseChanging(SceneOptions options, FavoriteColor newColor)
        {
            // ForBrightness wins over ForIsOn when both are set. For a colour, the brightness
            // comes from the colour itself, not from the device.
            if (options.HasFlag(SceneOptions.ForBrightness))
            {
                LastChangingArgs = new ChangingEventArgs(options, newColor.Brightness);
            }
            else if (options.HasFlag(SceneOptions.ForIsOn))
            {
                LastChangingArgs = new ChangingEventArgs(options, _lights.IsOn);
            }
            else
            {
                LastChangingArgs = new ChangingEventArgs(options, newColor);
            }
            Changing?.Invoke(this, LastChangingArgs);
        }

        private void RaiseChanging(SceneOptions options, LightStripSceneModel newScene)
        {
            if (options.HasFlag(SceneOptions.ForBrightness))
            {
                LastChangingArgs = new ChangingEventArgs(options, _lights.Brightness);
            }
            else if (options.HasFlag(SceneOptions.ForIsOn))
            {
                LastChangingArgs = new ChangingEventArgs(options, _lights.IsOn);
            }
            else
            {
                LastChangingArgs = new ChangingEventArgs(options, newScene);
            }
            Changing?.Invoke(this, LastChangingArgs);
        }

        private void RaiseChanging(SceneOptions options)
        {
            if (options.HasFlag(SceneOptions.ForBrightness))
            {
                LastChangingArgs = new ChangingEventArgs(options, _lights.Brightness);
            }
            else if (options.HasFlag(SceneOptions.ForIsOn))
            {
                LastChangingArgs = new ChangingEventArgs(options, _lights.IsOn);
            }
            Changing?.Invoke(this, LastChangingArgs);
        }
    }

    /// <summary>
    /// Each constructor sets Options plus exactly one of NewScene, NewColor, NewBrightness or
    /// NewIsOn; the others stay null.
    /// </summary>
    public class ChangingEventArgs : EventArgs
    {
        public SceneOptions Options { get; private set; }
        public LightStripSceneModel NewScene { get; private set; }
        public FavoriteColor NewColor { get; private set; }
        public int? NewBrightness { get; private set; }
        public bool? NewIsOn { get; private set; }

        public ChangingEventArgs(SceneOptions sceneOptions, LightStripSceneModel newScene)
        {
            Options = sceneOptions;
            NewScene = newScene;
        }

        public ChangingEventArgs(SceneOptions sceneOptions, FavoriteColor newColor)
        {
            Options = sceneOptions;
            NewColor = newColor;
        }

        public ChangingEventArgs(SceneOptions sceneOptions, int newBrightness)
        {
            Options = sceneOptions;
            NewBrightness = newBrightness;
        }

        public ChangingEventArgs(SceneOptions sceneOptions, bool newIsOn)
        {
            Options = sceneOptions;
            NewIsOn = newIsOn;
        }
    }
}
