/*
 * Run log entry that links two actors; clicking it opens the Skills tab of the character sheet for
 * one of them, but only when that actor is in the current party.
 */
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.UI.Managers;

namespace Assets.Code.UI.RunLog {

    public class RelationshipLogEntryBhv : LogEntryBhv {

        // Variables
        private Run.ActorLogData m_ActorLogDataA;
        private Run.ActorLogData m_ActorLogDataB;

        public void Init(Run.ActorLogData actorA, Run.ActorLogData actorB) {
            m_ActorLogDataA = actorA;
            m_ActorLogDataB = actorB;
        }

        public void OnClick() {
            // Zero means no target; actor A is used while the actor library still holds it,
            // otherwise actor B.
            uint characterSheetTargetGuid = 0;
            Actor.ActorInstance actorA = SingletonMonoBehaviour<Library<uint, Actor.ActorInstance>>.Instance.GetLibraryElement(m_ActorLogDataA.ActorGuid);

            if (actorA != null) {
                characterSheetTargetGuid = actorA.ActorGuid;
            }

            // Sometimes ActorA is not valid / valid anymore, instead the target to show is ActorB
            if (characterSheetTargetGuid == 0) {
                Actor.ActorInstance actorB = SingletonMonoBehaviour<Library<uint, Actor.ActorInstance>>.Instance.GetLibraryElement(m_ActorLogDataB.ActorGuid);
                if (actorB != null) {
                    characterSheetTargetGuid = actorB.ActorGuid;
                }
            }

            // The sheet opens only if a campaign with a roster exists and the target is among its
            // PARTY actors; if actor A exists but is not in the party, actor B is not tried and
            // nothing happens.
            if (characterSheetTargetGuid != 0) {
                bool showCharacterSheet = false;
                if (SingletonMonoBehaviour<Campaign.CampaignBhv>.HasInstance(false) && SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster != null) {
                    foreach (uint actorGuid in SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetActorGuids(Campaign.RosterStatusType.PARTY)) {
                        if (actorGuid == characterSheetTargetGuid) {
                            showCharacterSheet = true;
                            break;
                        }
                    }
                }

                if (showCharacterSheet) {
                    CommonUiBhv.Instance.ShowCharacterSheet(UI.Widgets.CharacterSheetUiBhv.Tab.Skills, characterSheetTargetGuid, false);
                }
            }
        }
    }

}
