/*
 * Callback signature that hands over one OAuth token from the Hammock library.
 */
using Hammock.Authentication.OAuth;

namespace Obvoto.BaseClasses.JustinTV
{
    public delegate void OAuthTokenDelegate(OAuthToken token);
}
