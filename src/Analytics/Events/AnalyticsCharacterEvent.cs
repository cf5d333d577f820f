/*
 * Sends an event to PlayFab as a character event. It does nothing until the interface reports a
 * login, then gathers property values and shared run data into the body and hands the result or
 * error back to the interface.
 */
using Assets.Code.Analytics.PlayFab;
using PlayFab;
using PlayFab.ClientModels;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsCharacterEvent : AnalyticsEventBase
    {
        public AnalyticsCharacterEvent(string name) : base(name)
        {
        }

        public override void SendEventToServer(AnalyticsServerInterface_PlayFab playFabInterface)
        {
            if (!playFabInterface.IsAuthenticated())
            {
                return;
            }

            // Reflected property values go in first, then the common data, both into the same
            // event data dictionary; sending the same object twice would add the same keys again,
            // and Dictionary.Add throws on the repeat.
            FillBodyData();
            AddCommonBodyData(playFabInterface);

            WriteClientCharacterEventRequest request = new WriteClientCharacterEventRequest
            {
                Body = m_bodyDictionary,
                EventName = m_eventName
            };

            PlayFabClientAPI.WriteCharacterEvent(request, (result) =>
            {
                playFabInterface.OnEventSent(result);
            }, (error) =>
            {
                playFabInterface.OnErrorCompletion(error);
            });
        }
    }
}
