/*
 * Button handlers for the previous and next skin buttons, which forward to the current run's stage
 * coach to cycle its selected skin.
 */
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    public class StageCoachSkinSelectorBhv : MonoBehaviour
    {
        public void OnPreviousSkinButton()
        {
            RunBhv.Instance.StageCoach.SelectPreviousStageCoachSkin();
        }

        public void OnNextSkinButton()
        {
            RunBhv.Instance.StageCoach.SelectNextStageCoachSkin();
        }
    }
}
