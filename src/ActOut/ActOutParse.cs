/*
 * Converts a row of act-out ids into source act-out definitions from the act-out library and
 * appends each one found to a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.ActOut
{
    public class ActOutParse
    {
        public const string CSV_KEY_ACT_OUTS = "act_outs";

        /// <summary>
        /// Cell 0 is skipped, and each later cell is read as an act-out id. The method returns true
        /// when at least one id resolved, so an empty row or a row of only unknown ids returns
        /// false and adds nothing.
        /// </summary>
        public static bool ParseTextIntoSourceActOuts(string[] cells, Type type, string id, List<SourceDefinition<ActOutDefinition>> destinationSourceActOuts)
        {
            var foundActOut = false;
            for (var i = 1; i < cells.Length; i++)
            {
                var actOutId = cells[i];
                var actOutDefinition = SingletonMonoBehaviour<Library<string, ActOutDefinition>>.Instance.GetLibraryElement(actOutId);
                if (actOutDefinition != null)
                {
                    SourceDefinition<ActOutDefinition> sourceActOutDefinition = new SourceDefinition<ActOutDefinition>(actOutDefinition);
                    destinationSourceActOuts.Add(sourceActOutDefinition);
                    foundActOut = true;
                }
                else
                {
                    // Unknown ids are dropped. The validation log is suppressed while the
                    // skip-validation editor pref is on.
                    if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing actout with id: {2}", type.Name, id, actOutId));
                    }
                }
            }
            return foundActOut;
        }
    }
}
