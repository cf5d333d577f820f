/*
 * Sends an event to PlayFab as a player event. It follows the same steps as the character event
 * but uses WriteClientPlayerEventRequest and WritePlayerEvent.
 */
using Assets.Code.Analytics.PlayFab;
using PlayFab;
using PlayFab.ClientModels;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsPlayerEvent : AnalyticsEventBase
    {
        public AnalyticsPlayerEvent(string name) : base(name)
        {
        }

        public override void SendEventToServer(AnalyticsServerInterface_PlayFab playFabInterface)
        {
            // Before authentication this method sends nothing and leaves the body unfilled.
            if (!playFabInterface.IsAuthenticated())
            {
                return;
            }

            FillBodyData();
            AddCommonBodyData(playFabInterface);

            WriteClientPlayerEventRequest request = new WriteClientPlayerEventRequest
            {
                Body = m_bodyDictionary,
                EventName = m_eventName
            };

            // The request is asynchronous: the success or error callback runs once PlayFab
            // answers, and either outcome is logged through the interface.
            PlayFabClientAPI.WritePlayerEvent(request, (result) =>
            {
                playFabInterface.OnEventSent(result);
            }, (error) =>
            {
                playFabInterface.OnErrorCompletion(error);
            });
        }
    }
}
