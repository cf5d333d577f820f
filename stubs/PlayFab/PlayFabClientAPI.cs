// Stand-in for PlayFab: no network. Sign-in makes (once) and keeps a local account for the custom id in a file
// under the persistent data path; events are appended to a local log there. Callbacks come on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    /// <summary>
    /// These codes number 0, 1 and 2 here, unlike PlayFab, whose codes carry their own fixed
    /// numbers, so a stored or compared numeric value won't match the real service.
    /// </summary>
    public enum PlayFabErrorCode { InvalidParams, AccountNotFound, NotAuthenticated }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport() =>
            (ApiEndpoint ?? "") + ": " + Error + ": " + ErrorMessage;
    }

    public static class PlayFabSettings
    {
        public static string TitleId { get; set; }
    }

    public static class PlayFabClientAPI
    {
        static LoginResult s_Login;

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            const string api = "/Client/LoginWithCustomID";
            // With no title id in the request or the settings, this stub goes on with an empty
            // one, unlike the PlayFab SDK, which throws a PlayFabException before sending the
            // call.
            string titleId = request?.TitleId ?? PlayFabSettings.TitleId ?? "";
            if (request == null || string.IsNullOrEmpty(request.CustomId))
            {
                Fail(api, PlayFabErrorCode.InvalidParams, "CustomId is required.", errorCallback);
                return;
            }

            string accounts = PlayFabLocal.File("accounts.txt");
            string key = titleId + "|" + request.CustomId;
            string playFabId = null, entityId = null;
            if (File.Exists(accounts))
                foreach (string line in File.ReadAllLines(accounts))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length == 3 && parts[0] == key) { playFabId = parts[1]; entityId = parts[2]; }
                }

            if (playFabId == null)
            {
                if (request.CreateAccount != true)
                {
                    Fail(api, PlayFabErrorCode.AccountNotFound, "User not found.", errorCallback);
                    return;
                }
                playFabId = Id16("player|" + key);
                entityId = Id16("title_player_account|" + key);
                File.AppendAllText(accounts, key + "\t" + playFabId + "\t" + entityId + "\n");
            }

            var result = new LoginResult
            {
                PlayFabId = playFabId,
                SessionTicket = playFabId + "-" + Guid.NewGuid().ToString("N"),
                EntityToken = new EntityTokenResponse { Entity = new EntityKey { Id = entityId, Type = "title_player_account" } }
            };
            PlayFabLocal.Later(() =>
            {
                s_Login = result;
                resultCallback?.Invoke(result);
            });
        }

        public static void WriteTitleEvent(WriteTitleEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback) =>
            WriteEvent("/Client/WriteTitleEvent", "title", request?.EventName, request?.Body, resultCallback, errorCallback);

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback) =>
            WriteEvent("/Client/WritePlayerEvent", "player", request?.EventName, request?.Body, resultCallback, errorCallback);

        public static void WriteCharacterEvent(WriteClientCharacterEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback) =>
            WriteEvent("/Client/WriteCharacterEvent", "character", request?.EventName, request?.Body, resultCallback, errorCallback);

        static void WriteEvent(string api, string kind, string eventName, Dictionary<string, object> body, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Without a login this stub reports NotAuthenticated to errorCallback on a later
            // frame, unlike PlayFab's client API, which throws a PlayFabException straight away.
            if (s_Login == null)
            {
                Fail(api, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method.", errorCallback);
                return;
            }
            if (string.IsNullOrEmpty(eventName))
            {
                Fail(api, PlayFabErrorCode.InvalidParams, "EventName is required.", errorCallback);
                return;
            }

            string eventId = Guid.NewGuid().ToString("N");
            var line = new StringBuilder();
            Json(line, new Dictionary<string, object>
            {
                ["EventId"] = eventId, ["Timestamp"] = DateTime.UtcNow, ["Kind"] = kind, ["EventName"] = eventName,
                ["PlayFabId"] = s_Login.PlayFabId, ["Body"] = body
            }, 0);
            File.AppendAllText(PlayFabLocal.File("events.log"), line.Append('\n').ToString());
            PlayFabLocal.Later(() => resultCallback?.Invoke(new WriteEventResponse { EventId = eventId }));
        }

        /// <summary>One JSON value: dictionaries and lists as such, numbers and booleans plain, anything else as its text.</summary>
        static void Json(StringBuilder sb, object value, int depth)
        {
            switch (value)
            {
                case null: sb.Append("null"); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case DateTime t: sb.Append(JsonSerializer.Serialize(t.ToString("o"))); return;
                case string str: sb.Append(JsonSerializer.Serialize(str)); return;
                case IDictionary dict when depth < 32:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        sb.Append(JsonSerializer.Serialize(Convert.ToString(e.Key, CultureInfo.InvariantCulture))).Append(':');
                        Json(sb, e.Value, depth + 1);
                    }
                    sb.Append('}');
                    return;
                case IEnumerable list when depth < 32:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (object item in list)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Json(sb, item, depth + 1);
                    }
                    sb.Append(']');
                    return;
            }
            if (value is IConvertible c && value.GetType().IsPrimitive && !(value is char))
            {
                double d = c.ToDouble(CultureInfo.InvariantCulture);
                if (!double.IsNaN(d) && !double.IsInfinity(d)) { sb.Append(c.ToString(CultureInfo.InvariantCulture)); return; }
            }
            sb.Append(JsonSerializer.Serialize(Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        static void Fail(string api, PlayFabErrorCode code, string message, Action<PlayFabError> errorCallback)
        {
            var error = new PlayFabError { ApiEndpoint = api, Error = code, ErrorMessage = message };
            PlayFabLocal.Later(() => errorCallback?.Invoke(error));
        }

        static string Id16(string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + text));
            return Convert.ToHexString(hash, 0, 8);
        }
    }
}
