/*
 * Turns one CSV row into torch level definitions. Cell 0 is the key, and each later cell is a
 * torch level id looked up in the torch level library. Found levels are appended to the caller's
 * list. Missing ids are reported through validation logging unless the skip-validation editor
 * preference is set.
 */
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Torch
{
    public static class TorchParse
    {
        public const string CSV_KEY_TORCH_LEVELS   = "torch_levels";

        /// <summary>
        /// Returns true if at least one level was found, so a row of key, known id and missing id
        /// is still valid. A row holding only the key returns false. type and id serve only in the
        /// failure message.
        /// </summary>
        public static bool ParseCellsIntoTorchLevels( string[] cells, Type type, string id, List<TorchLevelDefinition> destinationTorchLevels )
        {
            bool valid = false;

            // index starts from 1 since the 0 index is the key and isn't a torch level
            for ( int rewardIndex = 1; rewardIndex < cells.Length; rewardIndex++ )
            {
                // get the corresponding torch level
                string torchLevelId = cells[ rewardIndex ];
                TorchLevelDefinition torchLevelDefinition = SingletonMonoBehaviour<Library<string, TorchLevelDefinition>>.Instance.GetLibraryElement( torchLevelId );
                if ( torchLevelDefinition != null )
                {
                    destinationTorchLevels.Add( torchLevelDefinition );
                    valid = true;
                }
                else if( !TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION ) )
                {
                    ValidationCheckUtils.LogValidationFail( string.Format( "{0}: {1} has missing torch level with id: {2}", type.Name, id, torchLevelId ) );
                }
            }

            return valid;
        }
    }
}
