/*
 * Holds a coroutine together with a text description, a related GameObject, a priority that
 * defaults to 0, and two flags for UI rollovers and the pause menu. Only Info can be changed from
 * outside after construction.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class CombatPresentationRoutine
    {
        public IEnumerator Routine { get; }
        public int Priority { get; }
        public bool DisableUIRollovers { get; private set; }
        public bool DisablePauseMenu { get; private set; }
        public GameObject Reference { get; private set; }
        public string Info { get; set; }

        public CombatPresentationRoutine(IEnumerator routine, string info, GameObject reference, int priority = 0, bool disableUIRollovers = false, bool disablePauseMenu = false)
        {
            Routine = routine;
            Info = info;
            Reference = reference;
            Priority = priority;
            DisableUIRollovers = disableUIRollovers;
            DisablePauseMenu = disablePauseMenu;
        }
        /// <summary>
        /// The finalizer clears Reference when the garbage collector reclaims this object.
        /// </summary>
        ~CombatPresentationRoutine()
        {
            Reference = null;
        }
    }
}
