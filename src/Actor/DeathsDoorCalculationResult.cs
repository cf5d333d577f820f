/*
 * Custom enum with four named values, stat, token, editor_pref and automated_test, each created
 * once through the private constructor; the first is marked with StaticInitializer.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class DeathsDoorCalculationResult : CustomEnum<DeathsDoorCalculationResult>
    {
        private DeathsDoorCalculationResult(string name) : base(name){}

        [StaticInitializer] public static readonly DeathsDoorCalculationResult STAT = new DeathsDoorCalculationResult("stat");
        public static readonly DeathsDoorCalculationResult TOKEN = new DeathsDoorCalculationResult("token");
        public static readonly DeathsDoorCalculationResult EDITOR_PREF = new DeathsDoorCalculationResult("editor_pref");
        public static readonly DeathsDoorCalculationResult AUTOMATED_TEST = new DeathsDoorCalculationResult("automated_test");
    }
}
