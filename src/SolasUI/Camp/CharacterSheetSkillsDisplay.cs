/*
 * A MonoBehaviour whose Start and Update methods are both empty.
 */
using UnityEngine;


namespace Assets.Code.SolasUI.Camp
{
    public class CharacterSheetSkillsDisplay : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }


}
