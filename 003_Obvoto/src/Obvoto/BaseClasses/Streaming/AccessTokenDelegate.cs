/*
 * Callback signature that receives one AccessToken value.
 */
using static Obvoto.BaseClasses.Common;

namespace Obvoto.BaseClasses.Streaming
{
    public delegate void AccessTokenDelegate(AccessToken accessToken);
}
