/*
 * Adds nothing to CombatBeat, so only its type sets it apart.
 */
namespace Assets.Code.Combat.Presentation
{
    public class CombatBeatWait : CombatBeat
    {
    }
}
