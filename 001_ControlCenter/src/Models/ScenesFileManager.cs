namespace ControlCenter.Models
{
    /// <summary>
    /// The saved scenes of all accessories, in App.AppSettings.ScenesFolderPath and ProScenesFolderPath.
    /// (Started by the accessory developer with what the settings call; the scenes developer fills it.)
    /// </summary>
    public class ScenesFileManager
    {
        public void LoadScenesFromFile()
        {
        }

        public void SaveScenes()
        {
        }
    }
}
