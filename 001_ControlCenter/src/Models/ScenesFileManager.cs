/*
 * Keeps all scenes in memory in one list and moves them between that list and disk: loading
 * replaces the list with the contents of both folders, and saving writes it back grouped by
 * accessory. Callers change the list through AddScene and DeleteScene and must call SaveScenes for
 * a change to reach disk. Schemas are read once from an embedded resource and shared by all
 * instances, while each instance has its own scene list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ControlCenter.Models
{
    /// <summary>
    /// Keeps the scenes of every accessory and the built-in scene schemas. Legacy scenes are
    /// stored in SettingsContainer.ScenesFolderPath, pro scenes in ProScenesFolderPath, one XML
    /// file per accessory. The schemas come from the data file Scenes/SceneSchemas.xml that ships
    /// inside the program.
    /// </summary>
    public class ScenesFileManager
    {
        private const string SchemasResourceName = "ControlCenter.Scenes.SceneSchemas.xml";

        /// <summary>
        /// Loaded on first use; the default Lazy mode makes that load thread-safe and, if it
        /// throws, rethrows the same exception on each later access.
        /// </summary>
        private static readonly Lazy<List<LightStripSceneSchemaBase>> BuiltInSchemas = new(LoadBuiltInSchemas);
        private static readonly XmlSerializer SceneListSerializer = new(typeof(List<LightStripScene>));
        private static readonly XmlSerializer ProSceneListSerializer = new(typeof(List<LightStripScenePro>));

        /// <summary>
        /// Guards every read and write of _scenes.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<LightStripSceneBase> _scenes = [];

        public LightStripSceneBase GetDeviceScene(string deviceUniqueId, string sceneId)
        {
            lock (_lock)
            {
                // Returns the stored object itself, so a caller's changes to it reach the list
                // without AddScene.
                return _scenes.FirstOrDefault(s => s.LightStripDeviceUniqueID == deviceUniqueId && s.Id == sceneId);
            }
        }

        public LightStripSceneSchemaBase GetDeviceSceneSchema(string schemaId)
        {
            return BuiltInSchemas.Value.FirstOrDefault(s => s.Id == schemaId);
        }

        /// <summary>
        /// The pro schemas, or the schemas of legacy scenes.
        /// </summary>
        public IEnumerable<LightStripSceneSchemaBase> GetDeviceSceneSchemas(bool proScenes)
        {
            // The result is a lazy query over the shared list, run each time it is enumerated.
            return proScenes
                ? BuiltInSchemas.Value.OfType<LightStripSceneProSchema>()
                : BuiltInSchemas.Value.OfType<LightStripSceneSchema>();
        }

        /// <summary>
        /// A scene with the id of one the accessory already has takes its place.
        /// </summary>
        public void AddScene(LightStripSceneBase scene)
        {
            lock (_lock)
            {
                // The replaced scene's place is lost: the new one goes to the end, which also
                // moves it in the saved file.
                _scenes.RemoveAll(s => s.LightStripDeviceUniqueID == scene.LightStripDeviceUniqueID && s.Id == scene.Id);
                _scenes.Add(scene);
            }
        }

        public void DeleteScene(LightStripSceneBase scene)
        {
            lock (_lock)
            {
                _scenes.RemoveAll(s => s.LightStripDeviceUniqueID == scene.LightStripDeviceUniqueID && s.Id == scene.Id);
            }
        }

        /// <summary>
        /// Writes one file per accessory into each folder, and deletes the files of accessories
        /// that have no scenes of that kind any more.
        /// </summary>
        public void SaveScenes()
        {
            lock (_lock)
            {
                // Both kinds are saved under one lock, so AddScene and DeleteScene wait until both
                // folders are written.
                SaveScenes(App.AppSettings.ScenesFolderPath, _scenes.OfType<LightStripScene>().ToList(), SceneListSerializer);
                SaveScenes(App.AppSettings.ProScenesFolderPath, _scenes.OfType<LightStripScenePro>().ToList(), ProSceneListSerializer);
            }
        }

        public void LoadScenesFromFile()
        {
            lock (_lock)
            {
                // Clearing first makes a load replace the scenes in memory instead of adding to
                // them; a missing folder leaves that kind empty.
                _scenes.Clear();
                _scenes.AddRange(LoadScenes<LightStripScene>(App.AppSettings.ScenesFolderPath, SceneListSerializer));
                _scenes.AddRange(LoadScenes<LightStripScenePro>(App.AppSettings.ProScenesFolderPath, ProSceneListSerializer));
            }
        }

        private static void SaveScenes<T>(string folderPath, List<T> scenes, XmlSerializer serializer) where T : LightStripSceneBase
        {
            // Without a folder nothing is written or deleted.
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(folderPath);
                // Case-insensitive so the paths built here match those Directory.GetFiles returns
                // for the same files.
                var writtenFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // A null accessory id is grouped with the empty id, so both end up in _.xml.
                foreach (var deviceScenes in scenes.GroupBy(s => s.LightStripDeviceUniqueID ?? string.Empty))
                {
                    var filePath = Path.Combine(folderPath, FileNameOf(deviceScenes.Key));
                    using (var stream = File.Create(filePath))
                    {
                        serializer.Serialize(stream, deviceScenes.ToList());
                    }
                    writtenFiles.Add(filePath);
                }

                // Every other .xml file in the folder is removed, so when no scenes of this kind
                // remain the folder is emptied of .xml files.
                foreach (var filePath in Directory.GetFiles(folderPath, "*.xml").Where(f => !writtenFiles.Contains(f)))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                // Any failure stops the rest of this folder's writes and deletions, but the other
                // folder is still saved since the error is caught here.
                App.TraceLine(TraceLevel.Error, $"Saving scenes to {folderPath} failed: {e.Message}");
            }
        }

        /// <summary>
        /// A file that cannot be read is skipped, so one broken file costs only its own scenes.
        /// </summary>
        private static IEnumerable<T> LoadScenes<T>(string folderPath, XmlSerializer serializer) where T : LightStripSceneBase
        {
            var scenes = new List<T>();
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                return scenes;
            }

            foreach (var filePath in Directory.GetFiles(folderPath, "*.xml"))
            {
                try
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        // A file of the other scene kind does not deserialize as List<T> and is
                        // logged and skipped.
                        scenes.AddRange((List<T>)serializer.Deserialize(stream));
                    }
                }
                catch (Exception e)
                {
                    App.TraceLine(TraceLevel.Error, $"Loading scenes from {filePath} failed: {e.Message}");
                }
            }
            return scenes;
        }

        private static string FileNameOf(string deviceUniqueId)
        {
            // Each character that is invalid in a file name becomes '_', e.g. "a/b" gives "a_b".
            var name = string.Concat(deviceUniqueId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            // An empty id would leave just ".xml", so it becomes "_.xml".
            return (name.Length == 0 ? "_" : name) + ".xml";
        }

        private static List<LightStripSceneSchemaBase> LoadBuiltInSchemas()
        {
            using (var stream = typeof(ScenesFileManager).Assembly.GetManifestResourceStream(SchemasResourceName))
            {
                return ((LightStripSceneSchemaList)new XmlSerializer(typeof(LightStripSceneSchemaList)).Deserialize(stream)).Schemas;
            }
        }
    }
}
