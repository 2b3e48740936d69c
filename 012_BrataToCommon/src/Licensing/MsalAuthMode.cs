/*
 * Lists the sign-in modes that MsalService chooses between when it builds its client.
 */
using log4net;

namespace BrataTo.Common.Licensing
{
    internal enum MsalAuthMode
    {
        Default,
        WebView2,
        Broker
    }
}
