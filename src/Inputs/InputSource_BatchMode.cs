/*
 * Input source that yields no input: zero axes, a default pointer snapshot, null binding data, and
 * no-op action generation and map toggling. Listeners can still be registered through the base
 * class.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code.Inputs
{
    public class InputSource_BatchMode : InputSourceBase
    {
        public override bool InTextEntryMode { get { return false; } }

        public override float GetAxis(string id)
        {
            return 0;
        }

        public override InputPointerValues GetPointerValues()
        {
            // The parameterless struct constructor gives position (0,0) with every button flag
            // false.
            return new InputPointerValues();
        }

        public override string GetBindingsJson()
        {
            return null;
        }

        public override IReadOnlyList<InputActionDisplayInfo> GetActiveBindingsList()
        {
            // This returns null rather than an empty list, so callers must handle null.
            return null;
        }

        public override void GenerateInputAction(string actionName, string primaryBinding, string modifierBinding, string mapName, string device)
        {
            // no-op
        }

        public override void SetInputActionMapEnabled(string mapName, bool enabled)
        {
            // no-op
        }
    }
}
