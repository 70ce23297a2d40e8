/*
 * Puts a scene's id, device id and legacy flag on the WPF clipboard under a custom format and
 * reads them back as a tuple.
 */
using System;
using System.Windows;

namespace ControlCenter.Models
{
    public static class LightStripSceneClipboardManager
    {
        private const string SceneClipboardType = "com.elmetec.cc.sc";

        public static void Set(LightStripSceneModel model)
        {
            if (model == null)
            {
                return;
            }

            var data = (model.Id, model.LightStripDeviceUniqueID, model.IsLegacyScene).ToTuple();
            Clipboard.SetData(SceneClipboardType, data);
        }

        public static bool IsSet(bool supportsProScenes)
        {
            var data = Get();
            // True only when the copied scene's legacy flag is the opposite of supportsProScenes,
            // e.g. a legacy scene with supportsProScenes false.
            return data != null && data.Item3 == !supportsProScenes;
        }

        public static Tuple<string, string, bool> Get()
        {
            return Clipboard.GetData(SceneClipboardType) as Tuple<string, string, bool>;
        }
    }
}
