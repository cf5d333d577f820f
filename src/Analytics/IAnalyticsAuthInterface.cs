/*
 * Contract for logging in to PlayFab for analytics, reporting success or error through callbacks.
 */
using System;
using PlayFab.ClientModels;
using PlayFab;

namespace Assets.Code.Analytics
{
    public interface IAnalyticsAuthInterface
    {
        void Authenticate(Action<LoginResult> onCompletionCallback, Action<PlayFabError> onErrorCallback);
    }
}
