/*
 * Turns CSV cells holding route ids into route definitions looked up from the route library
 * singleton. The result tells the caller whether at least one id resolved.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Route
{
    public class RouteParse
    {
        public const string CSV_KEY_ROUTES = "routes";

        public static bool ParseTextIntoRoutes(string[] cells, System.Type type, string id, List<RouteDefinition> routeDefinitions)
        {
            bool didParse = false;
            // The loop starts at 1, so the first cell is never looked up.
            for (int i = 1; i < cells.Length; ++i)
            {
                var cell = cells[i];
                RouteDefinition routeDefinition = SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(cell);

                if (routeDefinition != null)
                {
                    // Duplicate ids add the same definition again. Nothing is deduplicated.
                    routeDefinitions.Add(routeDefinition);
                    didParse = true;
                }
                else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    // Unknown ids are reported through the validation log unless the
                    // skip-validation editor pref is set. They never stop the loop.
                    ValidationCheckUtils.LogValidationFail($"{type.Name}: {id} has missing route with id: {cell}");
                }
            }
            return didParse;
        }
    }
}
