/*
 * Six Prism events for logout, offline login and pre-measure syncing; only OfflineLoginEvent
 * carries a payload, a string, while the others carry none.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class LogoutBeginEvent : PubSubEvent { }
    public class LogoutEvent : PubSubEvent { }
    public class OfflineLoginEvent : PubSubEvent<string> { }

    public class PremeasureSyncingStartEvent : PubSubEvent { }
    public class PremeasureSyncingStopEvent : PubSubEvent { }
    public class PremeasureSyncingErrorEvent : PubSubEvent { }
}
