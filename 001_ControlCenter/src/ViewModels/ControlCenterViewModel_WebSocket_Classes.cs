/*
 * Declares the JSON payloads for WebSocket requests, responses and notifications about devices,
 * their light settings, battery state and saved colours and scenes. Each class is a data contract,
 * so DataContractJsonSerializer reads and writes the DataMember names as JSON keys, whatever the
 * C# member is called. Nullable members with EmitDefaultValue false are left out of the JSON while
 * null, so a message carries only the values that were assigned. Nested underscore-prefixed
 * classes give the shape of each params or result object. Messages with the same JSON shape still
 * declare their own nested types.
 */
using Obvoto.BaseClasses.HttpServer;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ControlCenter.ViewModels
{
    #region Requests

    /// <summary>
    /// Asks for the configuration of one device. The params object holds only the device
    /// identifier, and both are written even when the identifier is an empty string.
    /// </summary>
    [DataContract]
    class WebSocketRequest_GetDeviceConfiguration : WebSocketRequest
    {
        /// <summary>
        /// The initializer runs only when the object is built in code. DataContract deserialization
        /// does not call constructors, so an incoming message with no params key leaves Params
        /// null, and the same holds for every initialized member below.
        /// </summary>
        [DataMember(Name = "params", EmitDefaultValue = true)]
        public _Params Params { get; set; } = new();

        [DataContract]
        public class _Params
        {
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID { get; set; } = "";
        }
    }

    /// <summary>
    /// Partial update for a device. For example, if only Lights.Brightness = 50 is set, the params
    /// part serializes as {"deviceID":…,"lights":{"brightness":50}}, and every other light value
    /// and isAccessoryLinkEnabled is absent from the JSON.
    /// </summary>
    [DataContract]
    class WebSocketRequest_SetDeviceConfiguration : WebSocketRequest
    {
        [DataMember(Name = "params", EmitDefaultValue = true)]
        public _Params Params { get; set; } = new();

        [DataContract]
        public class _Params
        {
            /// <summary>
            /// This member has no initializer, so it stays null until assigned, and because
            /// EmitDefaultValue is true it is then written as JSON null rather than left out.
            /// </summary>
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID { get; set; }

            /// <summary>
            /// The default of bool? is null, not false, so EmitDefaultValue false drops only the
            /// unset case. Assigning false still writes "isAccessoryLinkEnabled":false, and the
            /// same applies to zero values in the light members below.
            /// </summary>
            [DataMember(Name = "isAccessoryLinkEnabled", EmitDefaultValue = false)]
            public bool? IsAccessoryLinkEnabled { get; set; }

            /// <summary>
            /// Always written. When no light value is set it comes out as an empty object {}.
            /// </summary>
            [DataMember(Name = "lights", EmitDefaultValue = true)]
            public _Lights Lights { get; set; } = new();

            [DataContract]
            public class _Lights
            {
                [DataMember(Name = "on", EmitDefaultValue = false)]
                public bool? On { get; set; }

                [DataMember(Name = "hue", EmitDefaultValue = false)]
                public double? Hue { get; set; }

                [DataMember(Name = "saturation", EmitDefaultValue = false)]
                public int? Saturation { get; set; }

                [DataMember(Name = "brightness", EmitDefaultValue = false)]
                public int? Brightness { get; set; }

                [DataMember(Name = "temperature", EmitDefaultValue = false)]
                public int? Temperature { get; set; }

                [DataMember(Name = "sceneId", EmitDefaultValue = false)]
                public string? SceneId { get; set; }
            }
        }
    }

    #endregion Requests

    #region Responses

    /// <summary>
    /// Built in code, the result starts with the initializer values. Build has no initializer and
    /// is therefore written as 0 unless assigned, since EmitDefaultValue is true.
    /// </summary>
    [DataContract]
    class WebSocketResponse_GetApplicationInfo : WebSocketResponse
    {
        [DataMember(Name = "result", EmitDefaultValue = true)]
        public _Result Result { get; set; } = new();

        [DataContract]
        public class _Result
        {
            [DataMember(Name = "appID", EmitDefaultValue = true)]
            public string AppID { get; set; } = "eccw";

            [DataMember(Name = "build", EmitDefaultValue = true)]
            public int Build { get; set; }

            [DataMember(Name = "name", EmitDefaultValue = true)]
            public string Name { get; set; } = "Obvoto Control Center";

            [DataMember(Name = "version", EmitDefaultValue = true)]
            public string Version { get; set; } = "1.0.0";

            [DataMember(Name = "interfaceRevision", EmitDefaultValue = true)]
            public int InterfaceRevision { get; set; } = 1;
        }
    }

    [DataContract]
    class WebSocketResponse_GetDevices : WebSocketResponse
    {
        /// <summary>
        /// Null until assigned, and then written as JSON null. An empty array is written as []
        /// instead.
        /// </summary>
        [DataMember(Name = "result", EmitDefaultValue = true)]
        public _Result[] Result { get; set; }

        [DataContract]
        public class _Result
        {
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID { get; set; } = "";

            [DataMember(Name = "name", EmitDefaultValue = true)]
            public string Name { get; set; } = "";

            [DataMember(Name = "type", EmitDefaultValue = true)]
            public int Type { get; set; }

            /// <summary>
            /// The C# name differs from the JSON key, and only the key firmwareVersionBuild matters
            /// on the wire. The same mapping is used in the device-added-or-removed notification.
            /// </summary>
            [DataMember(Name = "firmwareVersionBuild", EmitDefaultValue = true)]
            public int FirmwareBuild { get; set; }

            [DataMember(Name = "firmwareVersion", EmitDefaultValue = true)]
            public string FirmwareVersion { get; set; } = "";
        }
    }

    /// <summary>
    /// Full configuration of one device. Battery, favourite colours and favourite scenes are left
    /// out while null, so a reader must handle their absence, while deviceID and lights are always
    /// present.
    /// </summary>
    [DataContract]
    class WebSocketResponse_GetDeviceConfiguration : WebSocketResponse
    {
        [DataMember(Name = "result", EmitDefaultValue = true)]
        public _Result Result { get; set; } = new();

        [DataContract]
        public class _Result
        {
            /// <summary>
            /// A public field rather than a property. DataMember serializes fields the same way, so
            /// the JSON key deviceID still applies.
            /// </summary>
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID = string.Empty;

            /// <summary>
            /// With EmitDefaultValue false, a null Battery drops the whole battery object from the
            /// JSON.
            /// </summary>
            [DataMember(Name = "battery", EmitDefaultValue = false)]
            public _Battery Battery { get; set; }

            [DataMember(Name = "lights", EmitDefaultValue = true)]
            public _Lights Lights { get; set; } = new();

            [DataMember(Name = "favoriteColors", EmitDefaultValue = false)]
            public _FavoriteColor[] FavoriteColors { get; set; }

            [DataMember(Name = "favoriteScenes", EmitDefaultValue = false)]
            public _FavoriteScene[] FavoriteScenes { get; set; }

            [DataContract]
            public class _Lights
            {
                /// <summary>
                /// Non-nullable and always written, so "on":false appears for a light that is off.
                /// When deserializing a message without the key, the value is false.
                /// </summary>
                [DataMember(Name = "on", EmitDefaultValue = true)]
                public bool On { get; set; }

                [DataMember(Name = "hue", EmitDefaultValue = false)]
                public double? Hue { get; set; }

                [DataMember(Name = "saturation", EmitDefaultValue = false)]
                public int? Saturation { get; set; }

                [DataMember(Name = "brightness", EmitDefaultValue = false)]
                public int? Brightness { get; set; }

                /// <summary>
                /// The min and max values are separate nullable members, so each bound can be
                /// present or absent on its own.
                /// </summary>
                [DataMember(Name = "brightnessMin", EmitDefaultValue = false)]
                public int? BrightnessMin { get; set; }

                [DataMember(Name = "brightnessMax", EmitDefaultValue = false)]
                public int? BrightnessMax { get; set; }

                [DataMember(Name = "temperature", EmitDefaultValue = false)]
                public int? Temperature { get; set; }

                [DataMember(Name = "temperatureMin", EmitDefaultValue = false)]
                public int? TemperatureMin { get; set; }

                [DataMember(Name = "temperatureMax", EmitDefaultValue = false)]
                public int? TemperatureMax { get; set; }

                [DataMember(Name = "sceneId", EmitDefaultValue = false)]
                public string? SceneId { get; set; }
            }

            [DataContract]
            public class _Battery
            {
                [DataMember(Name = "level", EmitDefaultValue = true)]
                public double Level { get; set; }

                [DataMember(Name = "connectedToPowerSupply", EmitDefaultValue = true)]
                public bool ConnectedToPowerSupply { get; set; }

                [DataMember(Name = "bypassMode", EmitDefaultValue = true)]
                public bool BypassMode { get; set; }
            }

            [DataContract]
            public class _FavoriteColor
            {
                [DataMember(Name = "hue", EmitDefaultValue = true)]
                public double Hue { get; set; }

                [DataMember(Name = "saturation", EmitDefaultValue = true)]
                public int Saturation { get; set; }

                [DataMember(Name = "brightness", EmitDefaultValue = true)]
                public int Brightness { get; set; }
            }

            [DataContract]
            public class _FavoriteScene
            {
                [DataMember(Name = "id", EmitDefaultValue = true)]
                public string Id { get; set; } = string.Empty;

                [DataMember(Name = "name", EmitDefaultValue = true)]
                public string Name { get; set; } = string.Empty;

                /// <summary>
                /// Left out while null. A deserialized scene without the key has a null array, not
                /// an empty one.
                /// </summary>
                [DataMember(Name = "sceneElements", EmitDefaultValue = false)]
                public _SceneElement[] SceneElements { get; set; }

                [DataContract]
                public class _SceneElement
                {
                    [DataMember(Name = "hue", EmitDefaultValue = true)]
                    public double Hue { get; set; }

                    [DataMember(Name = "saturation", EmitDefaultValue = true)]
                    public int Saturation { get; set; }

                    [DataMember(Name = "brightness", EmitDefaultValue = true)]
                    public int Brightness { get; set; }
                }
            }
        }
    }

    [DataContract]
    class WebSocketResponse_SetDeviceConfiguration : WebSocketResponse
    {
        /// <summary>
        /// A null result is written as JSON null. A non-null value is serialized by its runtime
        /// type, which must be one the serializer can handle or serialization throws.
        /// </summary>
        [DataMember(Name = "result", EmitDefaultValue = true)]
        public object Result { get; set; }
    }

    #endregion Responses

    #region Notifications

    /// <summary>
    /// Carries the same keys as one entry of the device list response but uses its own types, so an
    /// entry must be copied member by member to build this notification.
    /// </summary>
    [DataContract]
    class WebSocketNotification_DeviceAddedOrRemoved : WebSocketNotification
    {
        [DataMember(Name = "params", EmitDefaultValue = true)]
        public _Params Params { get; set; } = new();

        [DataContract]
        public class _Params
        {
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID { get; set; } = string.Empty;

            [DataMember(Name = "name", EmitDefaultValue = true)]
            public string Name { get; set; } = string.Empty;

            [DataMember(Name = "type", EmitDefaultValue = true)]
            public int Type { get; set; }

            [DataMember(Name = "firmwareVersionBuild", EmitDefaultValue = true)]
            public int FirmwareBuild { get; set; }

            [DataMember(Name = "firmwareVersion", EmitDefaultValue = true)]
            public string FirmwareVersion { get; set; } = string.Empty;
        }
    }

    /// <summary>
    /// Has the same JSON contract as the device configuration response result, but with separate
    /// nested types. A value cannot be assigned from one to the other, and a member added to one
    /// shape must also be added to the other for the two messages to match.
    /// </summary>
    [DataContract]
    class WebSocketNotification_DeviceConfigurationChanged : WebSocketNotification
    {
        [DataMember(Name = "params", EmitDefaultValue = true)]
        public _Params Params { get; set; } = new();

        [DataContract]
        public class _Params
        {
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID { get; set; } = string.Empty;

            [DataMember(Name = "battery", EmitDefaultValue = false)]
            public _Battery Battery { get; set; }

            [DataMember(Name = "lights", EmitDefaultValue = true)]
            public _Lights Lights { get; set; } = new();

            [DataMember(Name = "favoriteColors", EmitDefaultValue = false)]
            public _FavoriteColor[] FavoriteColors { get; set; }

            [DataMember(Name = "favoriteScenes", EmitDefaultValue = false)]
            public _FavoriteScene[] FavoriteScenes { get; set; }

            [DataContract]
            public class _Lights
            {
                [DataMember(Name = "on", EmitDefaultValue = true)]
                public bool On { get; set; }

                [DataMember(Name = "hue", EmitDefaultValue = false)]
                public double? Hue { get; set; }

                [DataMember(Name = "saturation", EmitDefaultValue = false)]
                public int? Saturation { get; set; }

                [DataMember(Name = "brightness", EmitDefaultValue = false)]
                public int? Brightness { get; set; }

                [DataMember(Name = "brightnessMin", EmitDefaultValue = false)]
                public int? BrightnessMin { get; set; }

                [DataMember(Name = "brightnessMax", EmitDefaultValue = false)]
                public int? BrightnessMax { get; set; }

                [DataMember(Name = "temperature", EmitDefaultValue = false)]
                public int? Temperature { get; set; }

                [DataMember(Name = "temperatureMin", EmitDefaultValue = false)]
                public int? TemperatureMin { get; set; }

                [DataMember(Name = "temperatureMax", EmitDefaultValue = false)]
                public int? TemperatureMax { get; set; }

                [DataMember(Name = "sceneId", EmitDefaultValue = false)]
                public string? SceneId { get; set; }
            }

            [DataContract]
            public class _Battery
            {
                [DataMember(Name = "level", EmitDefaultValue = true)]
                public double Level { get; set; }

                [DataMember(Name = "connectedToPowerSupply", EmitDefaultValue = true)]
                public bool ConnectedToPowerSupply { get; set; }

                [DataMember(Name = "bypassMode", EmitDefaultValue = true)]
                public bool BypassMode { get; set; }
            }

            [DataContract]
            public class _FavoriteColor
            {
                [DataMember(Name = "hue", EmitDefaultValue = true)]
                public double Hue { get; set; }

                [DataMember(Name = "saturation", EmitDefaultValue = true)]
                public int Saturation { get; set; }

                [DataMember(Name = "brightness", EmitDefaultValue = true)]
                public int Brightness { get; set; }
            }

            [DataContract]
            public class _FavoriteScene
            {
                [DataMember(Name = "id", EmitDefaultValue = true)]
                public string Id { get; set; } = string.Empty;

                [DataMember(Name = "name", EmitDefaultValue = true)]
                public string Name { get; set; } = string.Empty;

                [DataMember(Name = "sceneElements", EmitDefaultValue = false)]
                public _SceneElement[] SceneElements { get; set; }

                [DataContract]
                public class _SceneElement
                {
                    [DataMember(Name = "hue", EmitDefaultValue = true)]
                    public double Hue { get; set; }

                    [DataMember(Name = "saturation", EmitDefaultValue = true)]
                    public int Saturation { get; set; }

                    [DataMember(Name = "brightness", EmitDefaultValue = true)]
                    public int Brightness { get; set; }
                }
            }
        }
    }

    /// <summary>
    /// Carries only the device identifier and a scene identifier. With SceneId null, lights
    /// serializes as an empty object {}, because the lights object itself is always written.
    /// </summary>
    [DataContract]
    class WebSocketNotification_DeviceConfigurationIsChanging : WebSocketNotification
    {
        [DataMember(Name = "params", EmitDefaultValue = true)]
        public _Params Params { get; set; } = new();

        [DataContract]
        public class _Params
        {
            [DataMember(Name = "deviceID", EmitDefaultValue = true)]
            public string DeviceID { get; set; } = string.Empty;

            [DataMember(Name = "lights", EmitDefaultValue = true)]
            public _Lights Lights { get; set; } = new();

            [DataContract]
            public class _Lights
            {
                [DataMember(Name = "sceneId", EmitDefaultValue = false)]
                public string? SceneId { get; set; }
            }
        }
    }

    #endregion Notifications
}
