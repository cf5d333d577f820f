using Assets.Code.Data;

namespace Assets.Code.Utils.Behaviors
{
    /// <summary>
    /// Maps a float parameter onto the range 0 to 1 for the base appearance logic.
    /// </summary>
    [UnityEngine.ExecuteInEditMode]
    // The variable appearance behavior sets an object active based on the value of a scriptable
    // variable
    //
    // Currently this only handles the most simple float case (true / false)
    // NOTE: Do not forget to add ExecuteInEditMode to any inherited variable appearances
    public class VariableAppearanceBhv : VariableTAppearanceBhv<float, ScriptableFloatParameter>
    {
        public override float GetMinValue()
        {
            return 0.0f;
        }

        public override float GetMaxValue()
        {
            return 1.0f;
        }
    }
}
