/*
 * Plain data holder for analytics values about the client, the capture device, peripherals,
 * picture-setting changes and codec modes. It has no logic, and most text fields default to
 * Utils.itemValueNotSet.
 */
namespace BaseClasses.Analytics.ApplicationInsights
{
    public class ApplicationInsightsConfig
    {
        /// <summary>
        /// clientName, clientVersion and the gchd name and version default to empty strings rather
        /// than the "Not set" marker used by the fields below.
        /// </summary>
        public string clientName = "";
        public string clientVersion = "";

        public string gchdName = "";
        public string gchdVersion = "";
        /// <summary>
        /// Holds -1 until a caller assigns a value.
        /// </summary>
        public int gchdBeta = -1;

        public string webcamBrand = Utils.itemValueNotSet;
        public string webcamModel = Utils.itemValueNotSet;

        public string microphoneBrand = Utils.itemValueNotSet;
        public string microphoneModel = Utils.itemValueNotSet;

        public bool obvotoPictureSettingChangedBrightness = false;
        public bool obvotoPictureSettingChangedContrast = false;
        public bool obvotoPictureSettingChangedSaturation = false;
        public bool obvotoPictureSettingChangedHue = false;

        public string decoderMode = Utils.itemValueNotSet;
        public string encoderMode = Utils.itemValueNotSet;

        public string obvotoFirmwareStringFromLog = Utils.itemValueNotSet;
        public string obvotoInputDeviceString = Utils.itemValueNotSet;

        public string obvotoAudioInputTypeString = Utils.itemValueNotSet;
        public string obvotoAudioInputNameString = Utils.itemValueNotSet;

        public string obvotoVideoInputString = Utils.itemValueNotSet;
        public string obvotoVideoEncodeProfileString = Utils.itemValueNotSet;

        public double deviceVideoBitrateFactor = 0;

        public bool firstSession = true;

    }
}
