// Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks): no link ever arrives on this device,
// so the event never fires.
using System;

namespace Firebase.DynamicLinks
{
    public class ReceivedDynamicLink
    {
        public Uri Url;
    }

    public class ReceivedDynamicLinkEventArgs : EventArgs
    {
        public ReceivedDynamicLink ReceivedDynamicLink;
    }

    public static class DynamicLinks
    {
        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;
    }
}
