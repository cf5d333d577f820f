/*
 * Holds one captured Unity log entry with a repeat count, and can cut its message to a fixed
 * maximum length.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils
{
    struct Log
    {
        const int maxMessageLength = 16382;
        public int Count;
        public string Message;
        public string StackTrace;
        public LogType Type;
        /// <summary>
        /// Equality ignores Count, so entries that differ only in their repeat count still match.
        /// </summary>
        public bool Equals(Log log) { return Message == log.Message && StackTrace == log.StackTrace && Type == log.Type; }

        public string GetTruncatedMessage()
        {
            if (string.IsNullOrEmpty(Message))
                return Message;

            if (Message.Length > maxMessageLength)
                return Message.Substring(0, maxMessageLength);
            return Message;
        }
    }
}
