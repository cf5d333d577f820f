/*
 * Connects analytics events to PlayFab. Authenticate starts a login through a PlayFabAuth_Epic
 * instance; on success the PlayFab id, session ticket and entity id are stored and the caller's
 * callback runs. IsAuthenticated only checks that the PlayFab id has been set. SendEvent passes
 * this interface to the event, so the event can check the login, read the account id and report
 * its result. Both send errors and login errors go to the Unity error log.
 */
using System;

using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

using IAnalyticsAuthInterface = Assets.Code.Analytics.IAnalyticsAuthInterface;
using AnalyticsEventBase = Assets.Code.Analytics.Events.AnalyticsEventBase;
using PlayFabAuth_Epic = Assets.Code.Analytics.PlayFab.PlayFabAuth_Epic;

namespace Assets.Code.Analytics.PlayFab
{
    public class AnalyticsServerInterface_PlayFab : IAnalyticsServerInterface
    {
        private IAnalyticsAuthInterface m_authenticator;
        private string m_playFabID = null;
        private string m_sessionTicket;
        private string m_titlePlayerAccountId = null;

        private Action m_callbackOnAuthentication;

        public AnalyticsServerInterface_PlayFab()
        {
            m_authenticator = new PlayFabAuth_Epic();
        }

        public void Authenticate(Action callback)
        {
            // Only the latest callback is kept, so a second call before login completes replaces
            // the first.
            m_callbackOnAuthentication = callback;
            m_authenticator.Authenticate(OnAuthenticationCompletion, OnErrorCompletion);
        }

        public bool IsAuthenticated()
        {
            return m_playFabID != null;
        }

        public void SendEvent(AnalyticsEventBase eventObj)
        {
            eventObj.SendEventToServer(this);
        }

        private void OnAuthenticationCompletion(LoginResult result)
        {
            m_playFabID = result.PlayFabId;
            m_sessionTicket = result.SessionTicket;
            // This entity id, not the PlayFab id, is what GetPlayerAccountId returns for the
            // PlayerID body field.
            m_titlePlayerAccountId = result.EntityToken.Entity.Id;

            if (m_callbackOnAuthentication != null)
            {
                m_callbackOnAuthentication();
            }

            Debug.Log("Analytics authentication successful");
        }

        public void OnEventSent(WriteEventResponse eventResponse)
        {
            Debug.Log("Event " + eventResponse.EventId + " sent");
        }

        public void OnErrorCompletion(PlayFabError error)
        {
            Debug.LogError(error.GenerateErrorReport());
        }

        public string GetPlayerAccountId()
        {
            return m_titlePlayerAccountId;
        }
    }
}
