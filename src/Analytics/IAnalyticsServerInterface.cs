/*
 * Analytics server contract: authenticate with an optional callback, check whether authenticated,
 * and send events.
 */
using System;
using Assets.Code.Analytics.Events;

namespace Assets.Code.Analytics
{
    public interface IAnalyticsServerInterface
    {
        void Authenticate(Action callback = null);
        bool IsAuthenticated();
        void SendEvent(AnalyticsEventBase eventObj);
    }
}
