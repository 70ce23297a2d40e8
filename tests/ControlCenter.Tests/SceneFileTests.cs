/*
 * Checks the scenes file manager kept in the application settings: scenes saved per device name
 * and scene id, loaded into a fresh manager, and forgotten once deleted. It also checks that the
 * built-in schema lists hold exactly the expected ids. The constructor starts the program settings
 * before each test.
 */
using System.Linq;
using ControlCenter.Configuration;
using ControlCenter.Models;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The scene files in the settings' scene folders, and the built-in schemas shipped with the
    /// program.
    /// </summary>
    public class SceneFileTests
    {
        public SceneFileTests()
        {
            AccessoryTests.StartProgramSettings();
        }

        [Fact]
        public void ScenesFileManager_SavesAndLoadsTheScenesOfEachDevice_AndForgetsDeletedOnes()
        {
            var files = App.AppSettings.ScenesFileManager;
            var sunset = LightStripSceneFactory.CreateFromSchema(files.GetDeviceSceneSchema("com.elmetec.cc.sc.sunset"), "Strip A", "Evening");
            // A pro scene whose first colour gets hue 15, so the round trip must keep parameter
            // values and not only ids.
            var comet = (LightStripScenePro)LightStripSceneFactory.CreateFromSchema(files.GetDeviceSceneSchema("com.elmetec.cc.sc.comet"), "Strip A", null);
            ((ColorListParamValue)comet.Parameters.Single(p => p.Name == "colors")).Value[0].Hue = 15;
            var otherDevicesSunset = LightStripSceneFactory.CreateFromSchema(files.GetDeviceSceneSchema("com.elmetec.cc.sc.sunset"), "Strip/B", "Evening");
            // Same id as the first sunset but another device name, one with a slash: scenes are
            // kept per device, so both must survive side by side.
            otherDevicesSunset.Id = sunset.Id;
            files.AddScene(sunset);
            files.AddScene(comet);
            files.AddScene(otherDevicesSunset);
            files.SaveScenes();

            // A second manager loads from the file, so the checks see what was saved rather than
            // the first manager's objects.
            var loaded = new ScenesFileManager();
            loaded.LoadScenesFromFile();
            Assert.Equal(sunset, loaded.GetDeviceScene("Strip A", sunset.Id));
            Assert.Equal(comet, loaded.GetDeviceScene("Strip A", comet.Id));
            Assert.Equal(15, ((LightStripScenePro)loaded.GetDeviceScene("Strip A", comet.Id)).Parameters.OfType<ColorListParamValue>().Single().Value[0].Hue);
            Assert.Equal(otherDevicesSunset, loaded.GetDeviceScene("Strip/B", sunset.Id));

            files.DeleteScene(otherDevicesSunset);
            files.DeleteScene(comet);
            files.SaveScenes();
            loaded.LoadScenesFromFile();
            Assert.Null(loaded.GetDeviceScene("Strip/B", sunset.Id));
            Assert.Null(loaded.GetDeviceScene("Strip A", comet.Id));
            Assert.Equal(sunset, loaded.GetDeviceScene("Strip A", sunset.Id));
            // Removes the last test scene, so the scenes file no longer holds any of them.
            files.DeleteScene(sunset);
            files.SaveScenes();
        }

        [Fact]
        public void BuiltInSchemas_HoldTheDefaultScenes_AndTheProScenesOfALightStrip()
        {
            var files = App.AppSettings.ScenesFileManager;
            // false picks the non-pro schemas: the default scene ids plus the fallback schema,
            // compared in sorted order.
            var legacyIds = files.GetDeviceSceneSchemas(false).Select(s => s.Id).ToList();
            Assert.Equal(Globals.LightStripSceneDefaultIds.Concat(new[] { LightStripSceneModel.FallbackSchemaId }).OrderBy(i => i), legacyIds.OrderBy(i => i));

            // A light strip whose favourites were generated lists as its generated scene ids
            // exactly the pro schemas, and each of these is a pro schema.
            var generated = new DeviceInfo { DeviceType = (int)WiFiAccessoryType.ObvotoLightStrip, LightStripFavoritesGenerated = true }.GeneratedSceneIds;
            Assert.Equal(generated.OrderBy(i => i), files.GetDeviceSceneSchemas(true).Select(s => s.Id).OrderBy(i => i));
            Assert.All(generated, id => Assert.IsType<LightStripSceneProSchema>(files.GetDeviceSceneSchema(id)));
        }
    }
}
