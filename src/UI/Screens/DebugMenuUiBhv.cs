/*
 * Debug screen with three buttons: one toggles Unity's default logger on or off, and the other two
 * step its filterLogType forward or back through every LogType value. Each change goes through a
 * handler that writes the logger and then refreshes the labels in the data context. Start runs
 * those handlers with the logger's current values, so the labels are correct before the first
 * click.
 */
using System;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Code.Actor;
using Assets.Code.Library;

namespace Assets.Code.UI.Screens
{
    public class DebugMenuUiBhv : UiScreenBhv
    {
		[Header("Debug Menu")]
		[SerializeField] private DataContextBhv m_dataContextBhv;

		[Header("Debug Menu - Logging")]
		[SerializeField] private Button m_loggingEnabledButton;
		[SerializeField] private Button m_loggingNextTypeButton;
		[SerializeField] private Button m_loggingPrevTypeButton;

		/// <summary>
		/// Write-only properties, each setting one data-context string that the screen's labels
		/// read.
		/// </summary>
		private string LoggingEnabledButtonText { set { m_dataContextBhv.SetStringValue("logging_enabled_button_text", value); } }
		private string LoggingText { set { m_dataContextBhv.SetStringValue("logging_text", value); } }
		private string LoggingNextTypeButtonText { set { m_dataContextBhv.SetStringValue("logging_next_type_button_text", value); } }
		private string LoggingPrevTypeButtonText { set { m_dataContextBhv.SetStringValue("logging_prev_type_button_text", value); } }

		protected override void Awake()
		{
			base.Awake();
		}

        protected override void Start()
        {
            // This is just to make the buttons nice and update
            OnLoggingEnabledChanged(DebugMenuUiBhv.Logging.LogEnabled);
            OnLoggingTypeChanged(DebugMenuUiBhv.Logging.CurrentLogType);
            
            base.Start();
        }

		public override void OnScreenPushed(UiScreenPushParams pushParams)
		{
			base.OnScreenPushed(pushParams);
		}

		protected override void AddListeners()
		{
			base.AddListeners();
			m_loggingEnabledButton.onClick.AddListener(HandleLoggingEnabledButton);
			m_loggingNextTypeButton.onClick.AddListener(HandleLoggingNextTypeButton);
			m_loggingPrevTypeButton.onClick.AddListener(HandleLoggingPrevTypeButton);
		}
		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			m_loggingEnabledButton.onClick.RemoveListener(HandleLoggingEnabledButton);
			m_loggingNextTypeButton.onClick.RemoveListener(HandleLoggingNextTypeButton);
			m_loggingPrevTypeButton.onClick.RemoveListener(HandleLoggingPrevTypeButton);
		}

		private void OnLoggingEnabledChanged(bool value)
		{
			Logging.LogEnabled = value;

			var strValue = value ? "True" : "False";
			LoggingEnabledButtonText = $"Logging Enabled: {strValue}";
		}

		private void HandleLoggingEnabledButton()
		{
			OnLoggingEnabledChanged(!Logging.LogEnabled);
		}

		/// <summary>
		/// The filter is set before the labels are written, so the Next/Prev labels show the
		/// neighbours of the new type.
		/// </summary>
		private void OnLoggingTypeChanged(LogType logType)
		{
			Logging.CurrentLogType = logType;

			LoggingText = $"Filter Log Type: {logType}";
			LoggingNextTypeButtonText = $"Next Type ({Logging.NextLogType})";
			LoggingPrevTypeButtonText = $"Prev Type ({Logging.PrevLogType})";
		}

		private void HandleLoggingNextTypeButton()
		{
			OnLoggingTypeChanged(Logging.NextLogType);
		}

		private void HandleLoggingPrevTypeButton()
		{
			OnLoggingTypeChanged(Logging.PrevLogType);
		}

        /// <summary>
        /// Reads and writes Debug.unityLogger directly and caches no state, so it always reflects
        /// the live logger.
        /// </summary>
        private static class Logging
        {
            public static bool LogEnabled { get => Debug.unityLogger.logEnabled; set => Debug.unityLogger.logEnabled = value; }
            public static LogType CurrentLogType { get => Debug.unityLogger.filterLogType; set => Debug.unityLogger.filterLogType = value; }

            /// <summary>
            /// Steps back one entry in LogTypes with wraparound. LogTypes is in enum value order,
            /// Error (0) through Exception (4), so from Error the previous type is Exception. If
            /// the current filter is not in the array, IndexOf gives -1 and the last entry is
            /// returned.
            /// </summary>
            public static LogType PrevLogType
            {
                get
                {
                    var idx = Array.IndexOf(LogTypes, CurrentLogType);
                    // Wrap
                    var newIdx = idx > 0 ? idx-1 : LogTypes.Length-1;
                    return LogTypes[newIdx];
                }
            }

            /// <summary>
            /// Steps forward one entry with wraparound, so from Exception (last) the next type is
            /// Error (first). An IndexOf of -1 becomes index 0.
            /// </summary>
            public static LogType NextLogType
            {
                get
                {
                    var idx = Array.IndexOf(LogTypes, CurrentLogType);
                    // Wrap
                    var newIdx = idx < LogTypes.Length-1 ? idx+1 : 0;
                    return LogTypes[newIdx];
                }
            }

            /// <summary>
            /// Every LogType value, in ascending numeric order as returned by Enum.GetValues.
            /// </summary>
            private static readonly LogType[] LogTypes = (LogType[])Enum.GetValues(typeof(LogType));
        }
    }
}
