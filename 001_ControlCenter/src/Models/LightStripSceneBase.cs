/*
 * Holds the four strings that identify a light-strip scene and gives them value semantics:
 * EqualsBase, Equals, GetHashCode and the == and != operators all compare the same four strings.
 * CopyFromDevice and CopyFromUI overwrite them from another scene. Duplicate makes a fresh
 * subclass instance and fills it through the virtual CopyFromDevice. DefaultState maps a Defaults
 * value onto SchemaId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ControlCenter.Models
{
    public abstract class LightStripSceneBase
    {
        public string LightStripDeviceUniqueID { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string SchemaId { get; set; }

        /// <summary>
        /// Returns false at the first of the four strings that differs, using ordinal string
        /// equality; otherScene must not be null.
        /// </summary>
        protected bool EqualsBase(LightStripSceneBase otherScene)
        {
            if (this.Name != otherScene.Name)
            {
                return false;
            }

            if (this.Id != otherScene.Id)
            {
                return false;
            }

            if (this.SchemaId != otherScene.SchemaId)
            {
                return false;
            }

            if (this.LightStripDeviceUniqueID != otherScene.LightStripDeviceUniqueID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Duplicate calls this, so a subclass override decides what a duplicate carries beyond
        /// these four strings.
        /// </summary>
        public virtual void CopyFromDevice(LightStripSceneBase otherScene)
        {
            this.LightStripDeviceUniqueID = otherScene.LightStripDeviceUniqueID;
            this.Name = otherScene.Name;
            this.Id = otherScene.Id;
            this.SchemaId = otherScene.SchemaId;
        }

        public virtual void CopyFromUI(LightStripSceneModel otherScene)
        {
            this.LightStripDeviceUniqueID = otherScene.LightStripDeviceUniqueID;
            this.Name = otherScene.Name;
            this.Id = otherScene.Id;
            this.SchemaId = otherScene.SchemaId;
        }

        public virtual LightStripSceneBase Duplicate()
        {
            LightStripSceneBase scene;
            // LightStripScenePro is tested first, so an instance passing both checks is copied as
            // a Pro scene; any other subclass throws InvalidOperationException.
            if (this is LightStripScenePro)
            {
                scene = new LightStripScenePro();
            }
            else if (this is LightStripScene)
            {
                scene = new LightStripScene();
            }
            else
            {
                throw new InvalidOperationException();
            }

            scene.CopyFromDevice(this);
            return scene;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Defaults? DefaultState
        {
            // Reading always yields null, so the property only has an effect when assigned.
            get { return null; }
            set
            {
                // Default1 to Default3 pick entries 0 to 2 of the configured default ids, e.g.
                // Default2 sets SchemaId to LightStripSceneDefaultIds[1]; null and UserCreated set
                // the fallback id; any other value leaves SchemaId unchanged.
                switch (value)
                {
                    case Defaults.Default1:
                        SchemaId = Configuration.Globals.LightStripSceneDefaultIds[0];
                        break;
                    case Defaults.Default2:
                        SchemaId = Configuration.Globals.LightStripSceneDefaultIds[1];
                        break;
                    case Defaults.Default3:
                        SchemaId = Configuration.Globals.LightStripSceneDefaultIds[2];
                        break;
                    case null:
                    case Defaults.UserCreated:
                        SchemaId = "com.elmetec.cc.scene.fallback";
                        break;
                }
            }
        }

        /// <summary>
        /// By the ShouldSerialize naming convention, returning false keeps DefaultState out of the
        /// output of serializers that honour it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeDefaultState()
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            // Any subclass passes this cast, so a Pro and a non-Pro scene with the same four
            // strings compare equal.
            var that = obj as LightStripSceneBase;
            if ((object)that == null)
            {
                return false;
            }

            return this.LightStripDeviceUniqueID == that.LightStripDeviceUniqueID
                && this.Name == that.Name 
                && this.Id == that.Id
                && this.SchemaId == that.SchemaId;
        }

        public override int GetHashCode()
        {
            // Overflow from the multiply-and-add steps wraps instead of throwing; a null string
            // contributes 0.
            unchecked
            {
                var hashCode = 1411419996;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.LightStripDeviceUniqueID);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Name);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Id);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.SchemaId);
                return hashCode;
            }
        }

        public static bool operator ==(LightStripSceneBase left, LightStripSceneBase right)
        {
            // Two nulls are equal and one null is unequal; otherwise this calls
            // left.Equals(right).
            return EqualityComparer<LightStripSceneBase>.Default.Equals(left, right);
        }

        public static bool operator !=(LightStripSceneBase left, LightStripSceneBase right)
        {
            return !(left == right);
        }
    }
}
