/*
 * Contract for a battle subsystem. PostCreate receives the configuration, the combat source and a
 * load flag; Destroy receives the result; JSON save and load work under its id.
 */
using Assets.Code.Combat.BattleConfiguration;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Combat
{
    public interface IBattleSystem
    {
        void PostCreate(BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad);

        void Destroy(BattleResult battleResult);

        string GetJsonId();

        JToken SaveToJson();

        void LoadFromJson(JObject data);
    }
}
