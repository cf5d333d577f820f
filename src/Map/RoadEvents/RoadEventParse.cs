/*
 * Turns road event ids from a parsed CSV row into definitions taken from the shared road event
 * library and adds each one found to the caller's list. Cell 0 is skipped. An id that is not found
 * is logged as a validation failure unless the skip-validation editor preference is set.
 */
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

using static Assets.Code.UI.ValidationCheckUtils;

namespace Assets.Code.Map.RoadEvents
{
    public static class RoadEventParse
    {
        public const string CSV_KEY_ROAD_EVENTS = "road_events";

        /// <summary>
        /// Returns true if at least one id resolved, so a row with no known ids after cell 0
        /// returns false. An id that appears twice is added twice.
        /// </summary>
        public static bool ParseTextIntoRoutes(string[] cells, Type type, string id, List<RoadEventDefinition> roadEventDefinitions)
        {
            bool parsed = false;
            for (int i = 1; i < cells.Length; i++)
            {
                string candidateId = cells[i];
                RoadEventDefinition routeDefinition = SingletonMonoBehaviour<Library<string, RoadEventDefinition>>.Instance.GetLibraryElement(candidateId);
                if (routeDefinition != null)
                {
                    roadEventDefinitions.Add(routeDefinition);
                    parsed = true;
                }
                else if(!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    ValidationCheckUtils.LogValidationFail($"{type.Name}: {id} has missing skill replacement with id: {candidateId}");
                }
            }
            return parsed;
        }
    }
}
