/*
 * Checks the round trip from a stored scene to its editing model, LightStripSceneModel, and back
 * to the stored scene. A scene is made from a built-in schema, wrapped with CreateFromSaved,
 * edited through the model's parameter models, and written back with CopyFromUI. The tests confirm
 * that the edits land in the scene while the schema's defaults stay untouched. They also confirm
 * that WasModified, DiscardChanges and RefreshInitialState follow the model's baseline. The last
 * test checks that only a rename by the user raises SceneNameChanged.
 */
using System.Collections.Generic;
using System.Linq;
using ControlCenter.Models;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// Scenes made from schemas by the factory, shown and edited as the scene list does
    /// (LightStripSceneModel), and taken back into the stored scene before they are sent.
    /// </summary>
    public class SceneModelTests
    {
        public SceneModelTests()
        {
            AccessoryTests.StartProgramSettings();
        }

        [Fact]
        public void ProSceneFromSchema_CarriesItsParameters_AndTakesBackTheirEdits()
        {
            var schema = (LightStripSceneProSchema)App.AppSettings.ScenesFileManager.GetDeviceSceneSchema("com.elmetec.cc.sc.comet");
            var scene = (LightStripScenePro)LightStripSceneFactory.CreateFromSchema(schema, "Strip A", null);

            // Made without a name, the scene takes the schema's id both as its own id and as its
            // schema id.
            Assert.Equal(schema.Id, scene.Id);
            Assert.Equal(schema.Id, scene.SchemaId);
            Assert.Equal(schema.Parameters.Select(p => p.Name), scene.Parameters.Select(p => p.Name));

            var model = LightStripSceneModel.CreateFromSaved(scene);
            Assert.False(model.IsLegacyScene);
            // One parameter model for each schema parameter, in schema order: colour list, int,
            // int enum, int.
            Assert.Equal(new[] { typeof(SceneColorListParamModel), typeof(SceneIntParamModel), typeof(SceneIntEnumParamModel), typeof(SceneIntParamModel) },
                model.Parameters.Select(p => p.GetType()));
            // The colours start as the schema's default list, and nothing has changed yet.
            Assert.Equal(((ColorListParamValue)schema.Parameters[0].Default).Value, model.Colors);
            Assert.False(model.WasModified);

            var tail = model.Parameters.OfType<SceneIntParamModel>().Single(p => p.Name == "tail");
            tail.DeviceValue = 9;
            model.Parameters.OfType<SceneColorListParamModel>().Single().Colors.Add(new FavoriteColor { Hue = 90, Saturation = 100, Brightness = 100 });
            // The tail change and the added colour each leave the model modified.
            Assert.True(model.WasModified);

            scene.CopyFromUI(model);
            Assert.Equal(9, scene.Parameters.OfType<IntParamValue>().Single(p => p.Name == "tail").Value);
            // The two default colours plus the added one make 3.
            Assert.Equal(3, scene.Parameters.OfType<ColorListParamValue>().Single().Value.Count);
            // The schema's defaults stay as they were.
            Assert.Equal(5, ((IntParamValue)schema.Parameters.Single(p => p.Name == "tail").Default).Value);
            // Still 2: had the scene or the model shared the default list instead of copying it,
            // the added colour would have made it 3.
            Assert.Equal(2, ((ColorListParamValue)schema.Parameters[0].Default).Value.Count);

            model.DiscardChanges();
            // DiscardChanges puts the model back to the values it was made with: tail 5 and two
            // colours.
            Assert.Equal(5, tail.DeviceValue);
            Assert.Equal(2, model.Colors.Count);
            Assert.False(model.WasModified);
        }

        [Fact]
        public void LegacySceneFromSchema_EditedInTheModel_KeepsTransitionAndDuration()
        {
            var schema = App.AppSettings.ScenesFileManager.GetDeviceSceneSchema("com.elmetec.cc.sc.rainbow");
            var scene = (LightStripScene)LightStripSceneFactory.CreateFromSchema(schema, "Strip A", "My rainbow");
            // Given a name, the scene gets an id of its own instead of the schema's.
            Assert.NotEqual(schema.Id, scene.Id);
            Assert.Equal("My rainbow", scene.Name);

            var model = LightStripSceneModel.CreateFromSaved(scene);
            Assert.True(model.IsLegacyScene);
            Assert.True(model.CanBeReset);
            Assert.Equal(6, model.Colors.Count);
            // The transition goes through the enum parameter in milliseconds converted from the
            // speed, and the duration through the int parameter.
            model.Parameters.OfType<SceneIntEnumParamModel>().Single().DeviceValue = TransitionSpeedConverter.ToMilliseconds(TransitionSpeed.VerySlow);
            model.Parameters.OfType<SceneIntParamModel>().Single().DeviceValue = 7000;
            model.Colors.RemoveAt(0);

            // The edits go into a duplicate, so the original scene is still there to compare
            // against.
            var stored = (LightStripScene)scene.Duplicate();
            stored.CopyFromUI(model);
            Assert.Equal(TransitionSpeed.VerySlow, stored.TransitionSpeed);
            Assert.Equal(7000, stored.DurationMs);
            Assert.Equal(model.Colors, stored.Colors);
            // The stored scene now differs from the original, so the duplicate did not share its
            // state.
            Assert.NotEqual(scene, stored);

            // A scene read again after it was sent counts as unmodified.
            model.RefreshInitialState();
            // RefreshInitialState makes the current values the new baseline.
            Assert.False(model.WasModified);
        }

        [Fact]
        public void ModelName_ChangedByTheUser_IsReported_ButNotWhenCopiedFromTheScene()
        {
            var scene = LightStripSceneFactory.CreateFromSchema(App.AppSettings.ScenesFileManager.GetDeviceSceneSchema("com.elmetec.cc.sc.aurora"), "Strip A", null);
            var model = LightStripSceneModel.CreateFromSaved(scene);
            var renamed = new List<string>();
            model.SceneNameChanged += m => renamed.Add(m.Name);

            scene.Name = "Northern lights";
            // CopyFrom with false takes the scene's new name, and that rename must not be
            // reported.
            model.CopyFrom(scene, false);
            model.Name = "Aurora borealis";

            // Only the direct assignment reached the handler.
            Assert.Equal(new[] { "Aurora borealis" }, renamed);
        }
    }
}
