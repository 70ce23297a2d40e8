/*
 * A light-strip scene that adds an ordered color list, a transition speed and a duration to the
 * shared scene base. Values arrive either from another device scene through CopyFromDevice or from
 * the UI scene model's parameter list through CopyFromUI, and both paths give this instance its
 * own cloned colors. Equality and the hash take in the base fields, speed, duration and the colors
 * in order.
 */
using ControlCenter.Helper.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ControlCenter.Models
{
    public class LightStripScene : LightStripSceneBase, IEquatable<LightStripScene>
    {
        public List<FavoriteColor> Colors { get; set; } = [];

        /// <summary>
        /// Transition speed between colors.
        /// </summary>
        public TransitionSpeed TransitionSpeed { get; set; }

        /// <summary>
        /// The duration for which this scene runs in milliseconds.
        /// <note type="caution">This field is maintained for compatibility with the Obvoto Keylight Live API,
        /// where <see cref="LightStripScene"/> and <see cref="KeyLightScene"/> currently share a common base class.</note>
        /// <note type="tip">0 means no timeout.</note>
        /// </summary>
        public int DurationMs { get; set; }

        /// <summary>
        /// The argument is expected to be a LightStripScene; the base call copies the shared fields
        /// before the light-strip ones.
        /// </summary>
        public override void CopyFromDevice(LightStripSceneBase otherSceneBase)
        {
            // name, lightstripdeviceuniqueid, id, schemaid
            base.CopyFromDevice(otherSceneBase);
            var lightstripOtherSceneBase = otherSceneBase as LightStripScene;
            TransitionSpeed = lightstripOtherSceneBase.TransitionSpeed;
            this.DurationMs = lightstripOtherSceneBase.DurationMs;
            // Each color is cloned into a fresh list, so editing this scene's colors does not
            // change the source scene.
            var colors = new List<FavoriteColor>();
            foreach (var color in lightstripOtherSceneBase.Colors)
                colors.Add((FavoriteColor)color.Clone());
            Colors = colors;
        }

        public override void CopyFromUI(LightStripSceneModel otherScene)
        {
            base.CopyFromUI(otherScene);
            // Parameters are looked up by name. transition_speed holds milliseconds that
            // TransitionSpeedConverter turns into a speed, and any value other than 1, 1000, 5000
            // or 10000 becomes Medium. duration supplies DurationMs, and the first color list
            // parameter supplies the colors.
            var transitionSpeedParam = otherScene.Parameters.OfType<SceneIntEnumParamModel>().FirstOrDefault(p => p.Name == "transition_speed");

            TransitionSpeed = TransitionSpeedConverter.ToTransitionSpeed(transitionSpeedParam.DeviceValue);

            var duration_param = otherScene.Parameters.OfType<SceneIntParamModel>().FirstOrDefault(p => p.Name == "duration");

            DurationMs = duration_param.DeviceValue;

            var colors = otherScene.Parameters.OfType<SceneColorListParamModel>().FirstOrDefault();
            this.Colors = colors.Colors.Select(c => c.Clone<FavoriteColor>()).ToList();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LightStripScene);
        }

        public bool Equals(LightStripScene otherScene)
        {
            if (otherScene is null)
                return false;

            if (ReferenceEquals(this, otherScene))
                return true;

            if (!EqualsBase(otherScene))
                return false;

            if ((DurationMs != null || otherScene.DurationMs != null) && !DurationMs.Equals(otherScene.DurationMs))
                return false;

            if ((TransitionSpeed != null || otherScene.TransitionSpeed != null) && !TransitionSpeed.Equals(otherScene.TransitionSpeed))
                return false;

            // SequenceEqual compares colors pairwise with FavoriteColor equality, so the same
            // colors in a different order make two scenes unequal.
            if (!Colors.SequenceEqual(otherScene.Colors))
                return false;

            return true;
        }

        /// <summary>
        /// Mixes LightStripDeviceUniqueID, Name, Id, SchemaId, every color, the speed and the
        /// duration with a multiply-and-add step; unchecked lets the multiplications wrap instead
        /// of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1043043911;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LightStripDeviceUniqueID);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SchemaId);
                // The list is hashed by its contents in order, matching how Equals compares it.
                if (Colors != null)
                    foreach (var color in Colors)
                        hashCode = hashCode * -1521134295 + EqualityComparer<FavoriteColor>.Default.GetHashCode(color);
                hashCode = hashCode * -1521134295 + TransitionSpeed.GetHashCode();
                hashCode = hashCode * -1521134295 + DurationMs.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Reference-equal or both-null operands are equal; otherwise a single null operand makes
        /// them unequal before Equals runs.
        /// </summary>
        public static bool operator ==(LightStripScene obj1, LightStripScene obj2)
        {
            if (ReferenceEquals(obj1, obj2))
                return true;
            if (obj1 is null)
                return false;
            if (obj2 is null)
                return false;

            return obj1.Equals(obj2);
        }

        public static bool operator !=(LightStripScene obj1, LightStripScene obj2) => !(obj1 == obj2);

    }
}
