/*
 * Callback signature that passes a whole list of AccessToken values at once.
 */
using System.Collections.Generic;
using static Obvoto.BaseClasses.Common;

namespace Obvoto.BaseClasses.Streaming
{
    public delegate void UpdateTokensInSettingsDelegate(List<AccessToken> tokens);
}
