using Assets.Code.Game;
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.CommonLogic.Randomization
{
    public class CommonRandomization
    {
        /// <summary>
        /// Use this RandomContainer identifier to determine if a GameObject should be active. 
        /// </summary>
        public const string RANDOM_GAMEOBJECT_IDENTIFIER = "Common_GameObject_Identifier";
    }

    /// <summary>
    /// Automatically set a <see cref="GameObject"/> to randomly be active in the scene based off a percentage chance. 
    /// </summary>
    [AddComponentMenu( "TalbeVik/Gameplay/Random Active" )]
    public class RandomActiveBhv : MonoBehaviour
    {
        [SerializeField]
        [Range( 0.0f, 1.0f )]
        [Tooltip( "What percentage chance will this GameObject be active?" )] 
        private float m_ActiveChance = 0.5f;

        /// <summary>
        /// Runs once at Start; a Range value of 0 never activates the object, and 1 always does.
        /// </summary>
        void Start()
        {
            bool isActive = RandomContainer.CheckValue( RandomIdentifier.RANDOM_GAMEOBJECT, m_ActiveChance );
            gameObject.SetActive( isActive );
        }
    }
}
