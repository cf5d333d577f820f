/*
 * Appends text lines to per-id log files. The first append for an id creates a timestamped path
 * under the run saves root. Each line is also echoed to the Unity console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Utils
{
	public static class LogToFileUtils
	{
		private static Dictionary<string, string> s_LogFilePathPerId = new Dictionary<string, string>();

		private static List<string> s_Lines = new List<string>();

		/// <summary>
		/// Runs when play mode starts, so with domain reload off each session starts new files.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ResetForExpPlayMode()
		{
			s_LogFilePathPerId.Clear();
		}

		public static string StartNewLog(string logId)
		{
			string newLogFilePath = CreateNewLogPath(logId);
			s_LogFilePathPerId[logId] = newLogFilePath;
			return newLogFilePath;
		}

		private static string CreateNewLogPath(string logId)
		{
			string rootPath = SaveUtils.GetRunSavesRootPath(true);

			DateTime currTime = DateTime.Now;
			// Name is id, underscore, local time as yyMMdd_HHmmss, then .txt.
			string newFileName = logId + "_" + currTime.ToString("yyMMdd_HHmmss") + ".txt";

			return rootPath + "/" + newFileName;
		}

		public static void AppendToLog(string logId, string log)
		{
			if (!s_LogFilePathPerId.TryGetValue(logId, out string logFilePath))
			{
				logFilePath = StartNewLog(logId);
			}

			try
			{
				// Reused one-line buffer for AppendAllLines; write errors are logged, not thrown.
				s_Lines.Clear();
				s_Lines.Add(log);
				Debug.Log(log);
				File.AppendAllLines(logFilePath, s_Lines);
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
			}
		}
	}
}
