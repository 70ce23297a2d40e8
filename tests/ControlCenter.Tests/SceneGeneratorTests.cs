/*
 * Checks ProSceneGenerator's per-LED output for three pro schemas (chase, gradient and sparkle),
 * and how a light strip model sends a scene and then a colour to a local accessory server, read
 * back over HTTP. GenerateScene takes the schema, the scene, the on state, the brightness and the
 * LED count, and returns one value per LED with one element per schema step. ProScene and
 * SetColors prepare a scene from a built-in schema. The constructor starts the program settings,
 * and Dispose shuts down the model and the server only where a test made them.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AccessoryStandIn;
using ControlCenter.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The values that a pro scene gives each LED, and how they and a colour scene reach a light
    /// strip (what SceneManager.SetSceneOnDeviceAsync and SetColorOnDeviceAsync send).
    /// </summary>
    public class SceneGeneratorTests : IDisposable
    {
        private AccessoryStandInServer _standIn;
        private WiFiAccessoryModel _model;

        public SceneGeneratorTests()
        {
            AccessoryTests.StartProgramSettings();
        }

        public void Dispose()
        {
            // Blocks with Wait because IDisposable is synchronous; the null checks cover the tests
            // that never start a server.
            _model?.UninitializeAsync().Wait();
            _standIn?.Dispose();
        }

        private static (LightStripSceneProSchema, LightStripScenePro) ProScene(string name)
        {
            var schema = (LightStripSceneProSchema)App.AppSettings.ScenesFileManager.GetDeviceSceneSchema("com.elmetec.cc.sc." + name);
            // The scene is made for device Strip A, with no name given.
            return (schema, LightStripSceneProFactory.CreateFromSchema(schema, "Strip A", null));
        }

        private static void SetColors(LightStripScenePro scene, params int[] hues)
        {
            // Replaces the single colour-list parameter with colours at full saturation and
            // brightness in the given hues.
            scene.Parameters.OfType<ColorListParamValue>().Single().Value = hues.Select(h => new FavoriteColor { Hue = h, Saturation = 100, Brightness = 100 }).ToList();
        }

        [Fact]
        public void Chase_GivesEachLedItsSteps_WithTheHeadRunningAlongTheStrip()
        {
            var (schema, scene) = ProScene("comet");
            SetColors(scene, 200);
            // A tail of two LEDs, which the brightness row below relies on.
            scene.Parameters.OfType<IntParamValue>().Single(p => p.Name == "tail").Value = 2;

            var values = ProSceneGenerator.GenerateScene(schema, scene, true, 40, 12);

            Assert.Equal(12, values.NumberOfLights);
            Assert.All(values.Values, v =>
            {
                // Every LED carries the scene's id and name, On 1, brightness 40 and as many
                // elements as the schema has steps.
                Assert.Equal((scene.Id, scene.Name, 1, 40.0, schema.Steps), (v.Id, v.Name, v.On.Value, v.Brightness.Value, v.NumberOfSceneElements.Value));
                Assert.Equal(schema.Steps, v.SceneElements.Length);
                // Each step lasts 300 ms with a 1 ms transition.
                Assert.All(v.SceneElements, e => Assert.Equal((300, 1), (e.DurationMs.Value, e.TransitionMs.Value)));
            });
            // 24 steps over 12 LEDs: the head moves one LED every second step; two LEDs of tail fade behind it.
            Assert.Equal(new double[] { 0, 0, 33, 67, 100, 0, 0, 0, 0, 0, 0, 0 }, values.Values.Select(v => v.SceneElements[8].Brightness.Value));
            // Each LED reaches full brightness at twice its index, so LED 5 peaks at step 10; at
            // step 8 LED 4 is full, with LEDs 3 and 2 at 67 and 33.
            Assert.Equal(Enumerable.Range(0, 12).Select(led => 2 * led), values.Values.Select(v => Array.FindIndex(v.SceneElements, e => e.Brightness == 100)));
        }

        [Fact]
        public void Gradient_SpreadsTheColorsAlongTheStrip_AndMovesThem()
        {
            var (schema, scene) = ProScene("rainbow-pro");
            SetColors(scene, 0, 120, 240);

            var values = ProSceneGenerator.GenerateScene(schema, scene, false, 80, 6);

            // At step 0 the six LEDs show hues 60 degrees apart, from 0 to 300.
            Assert.Equal(new double[] { 0, 60, 120, 180, 240, 300 }, values.Values.Select(v => v.SceneElements[0].Hue.Value));
            // After a sixth of the loop every LED shows what its neighbour showed first.
            var sixth = schema.Steps / 6;
            // LED i at that step equals LED i+1 at step 0, so the colours move toward the lower
            // LED indexes.
            Assert.Equal(values.Values.Skip(1).Select(v => v.SceneElements[0].Hue), values.Values.Take(5).Select(v => v.SceneElements[sixth].Hue));
            // An off strip (false) gives On 0 on every LED.
            Assert.All(values.Values, v => Assert.Equal(0, v.On));
        }

        [Fact]
        public void Sparkle_LightsAsManyLedsAsTheDensityAsks()
        {
            var (schema, scene) = ProScene("stargazer");
            var density = scene.Parameters.OfType<IntParamValue>().Single(p => p.Name == "density");

            density.Value = 0;
            // Density 0 lights nothing at any step, and density 100 lights every LED at every
            // step.
            Assert.All(ProSceneGenerator.GenerateScene(schema, scene, true, 100, 30).Values.SelectMany(v => v.SceneElements), e => Assert.Equal(0, e.Brightness));
            density.Value = 100;
            Assert.All(ProSceneGenerator.GenerateScene(schema, scene, true, 100, 30).Values.SelectMany(v => v.SceneElements), e => Assert.True(e.Brightness > 0));
            density.Value = 30;
            var lit = ProSceneGenerator.GenerateScene(schema, scene, true, 100, 30).Values.SelectMany(v => v.SceneElements).Count(e => e.Brightness > 0);
            // With density 30 over 30 LEDs, the lit elements summed over all steps must fall
            // between 20 % and 40 % of LEDs times steps.
            Assert.InRange(lit, 30 * schema.Steps * 20 / 100, 30 * schema.Steps * 40 / 100);
        }

        [Fact]
        public async Task LightStrip_KeepsAndAnswersTheSceneItIsSent_UntilAColorEndsIt()
        {
            _standIn = AppTestSetup.StartStandIn("LightStrip");
            int port = _standIn.Port;
            _model = new WiFiAccessoryModel(new DeviceInfo { UniqueID = "Strip A (02:00:00:10:20:30)", Name = "Strip A", IpAddress = $"127.0.0.1:{port}" }, false);
            Assert.True(await _model.InitializeAsync());
            var lights = _model.Lights;
            // The strip must report pro scene support before a pro scene is sent to it.
            Assert.True(lights.HasProScenes);

            var (schema, scene) = ProScene("flow");
            // The scene is generated with the strip's current on state and brightness, and with
            // the LED count the accessory reports.
            await lights.SetSceneValues(ProSceneGenerator.GenerateScene(schema, scene, lights.IsOn, lights.Brightness, _model.Common.AccessoryInfo.LedCount));

            var answered = await GetLightsAsync(port);
            // The accessory answers 60 lights, one per LED, each with the scene's id and one
            // element per step.
            Assert.Equal(60, (int)answered["numberOfLights"]);
            Assert.Equal(60, answered["lights"].Count());
            Assert.All(answered["lights"], l => Assert.Equal((scene.Id, schema.Steps), ((string)l["id"], l["scene"].Count())));

            // The scene's brightness follows the strip's.
            Assert.True(await lights.SetBrightnessAsync(30));
            // A brightness change after the scene was sent updates every LED's brightness on the
            // accessory.
            Assert.All((await GetLightsAsync(port))["lights"], l => Assert.Equal(30, (int)l["brightness"]));

            // A one-value colour replaces the scene, and the accessory then holds a single light
            // without scene elements.
            await lights.SetSceneColorValues(new WiFiAccessoryLightsValues { NumberOfLights = 1, Values = new[] { new WiFiAccessoryLightsValue { Hue = 120, Saturation = 100, Brightness = 50 } } });
            answered = await GetLightsAsync(port);
            Assert.Equal(1, (int)answered["numberOfLights"]);
            Assert.Null(answered["lights"][0]["scene"]);
            Assert.Equal(120, (double)answered["lights"][0]["hue"]);
        }

        private static async Task<JObject> GetLightsAsync(int port)
        {
            using (var client = new WebClient())
            {
                // Reads the accessory's lights endpoint directly, not through the model, to see
                // what actually arrived.
                return JObject.Parse(await client.DownloadStringTaskAsync($"http://127.0.0.1:{port}/obvoto/lights"));
            }
        }
    }
}
