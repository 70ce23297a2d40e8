/*
 * Base for an accessory's per-feature request groups. Each subclass implements InitializeAsync and
 * UninitializeAsync and reaches the device through its parent model's communication client.
 * TryGetCommunicationClient lets a subclass skip a request with a warning trace when the client is
 * missing. SetIsInitialized records the lifecycle state and raises a change notification and a
 * trace only on a real change.
 */
using Obvoto.BaseClasses.WPF;
using System.Diagnostics;
using System.Threading.Tasks;
using ControlCenter.Helper.Communication;

namespace ControlCenter.Models
{
    public abstract class WiFiAccessoryRequests : NotifiableData
    {
        #region abstracts

        public abstract Task<bool> InitializeAsync();
        public abstract Task UninitializeAsync();

        #endregion

        #region properties
        public WiFiAccessoryModel Parent { get; }
        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Unlike TryGetCommunicationClient, this can yield null without logging, so callers must
        /// handle null themselves.
        /// </summary>
        protected ICommunicationClient CommunicationClient => Parent.CommunicationClient;

        protected bool TryGetCommunicationClient(out ICommunicationClient communicationClient)
        {
            communicationClient = Parent.CommunicationClient;
            if (communicationClient != null)
            {
                return true;
            }

            App.TraceLine(TraceLevel.Warning, $"Skipping {GetType().Name} request for {Parent.DeviceName}: communication client is unavailable.");
            return false;
        }

        #endregion

        #region constructor

        /// <summary>
        /// Parent is stored without a check, and every member dereferences it, so it must not be
        /// null.
        /// </summary>
        protected WiFiAccessoryRequests(WiFiAccessoryModel parent)
        {
            Parent = parent;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns the resulting state so overrides can end with return SetIsInitialized(success).
        /// </summary>
        protected bool SetIsInitialized(bool value)
        {
            if (IsInitialized != value)
            {
                IsInitialized = value;
                NotifyPropertyChanged(nameof(IsInitialized));
                App.TraceLine(TraceLevel.Info, $"{GetType().Name} of {Parent.DeviceName} isInitialized set to {value}");
            }

            return IsInitialized;
        }

        #endregion
    }
}
