// 001 names 003's analytics service (MParticle) IAnalyticsService and its event types
// AnalyticsCustomEventType; these aliases join the two names.
global using IAnalyticsService = Obvoto.BaseClasses.MParticle;
global using AnalyticsCustomEventType = Obvoto.BaseClasses.MParticleCustomEventType;

using Obvoto.BaseClasses;

namespace ControlCenter.Helper
{
    /// <summary>
    /// 003's MParticle as 001 creates it: with the app id (which MParticle does not send) and the
    /// key and secret apart. MParticle takes them as one encrypted credentials string; the code
    /// holds placeholders for both.
    /// </summary>
    public class DataMaster : MParticle
    {
        public DataMaster(string applicationName, string package, string appId, string key, string secret)
            : base(applicationName, package, key + ":" + secret)
        {
        }
    }
}
