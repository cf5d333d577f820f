/*
 * Logs in to PlayFab with a custom id taken from Unity's device unique identifier, creating an
 * account if none exists, and forwards the result or error to the given callbacks.
 */
using PlayFab;
using PlayFab.ClientModels;

using IAnalyticsAuthInterface = Assets.Code.Analytics.IAnalyticsAuthInterface;
using System;
using UnityEngine;

namespace Assets.Code.Analytics.PlayFab
{
    public class PlayFabAuth_Epic : IAnalyticsAuthInterface
    {
        /// <summary>
        /// This field is public and is not set in this class, so unless it is assigned before
        /// Authenticate it stays null and the login requests no extra player info.
        /// </summary>
        public GetPlayerCombinedInfoRequestParams m_InfoRequestParams;

        public PlayFabAuth_Epic() : base()
        {
        }

        public void Authenticate(Action<LoginResult> onCompletionCallback, Action<PlayFabError> onErrorCallback)
        {
            LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CustomId = SystemInfo.deviceUniqueIdentifier,
                CreateAccount = true,
                InfoRequestParameters = m_InfoRequestParams,
            };

            PlayFabClientAPI.LoginWithCustomID(request, (result) =>
            {
                if (onCompletionCallback != null)
                {
                    onCompletionCallback(result);
                }

            }, (error) =>
            {
                // If an error callback is given, the error is passed to it and not logged here; if
                // not, the error goes to the Unity error log instead.
                if (onErrorCallback != null)
                {
                    onErrorCallback(error);
                    return;
                }

                Debug.LogError(error.GenerateErrorReport());
            });
        }
    }
}
