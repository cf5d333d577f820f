/*
 * Registers, on Awake, a callback that runs after the GameInstaller installer completes; the
 * callback then calls PostInit on four library singletons in a fixed order.
 */
using Assets.Code.Actor;
using Assets.Code.Effect;
using Assets.Code.Story;
using UnityEngine;

namespace Assets.Code.Library
{
    public class LibraryPostInitBhv : MonoBehaviour
    {
        protected void Awake()
        {
            Globals.RegisterPostInstallerCallback<GameInstaller>(PostInit);
        }

        private void PostInit()
        {
            LibraryEffect.LibraryEffectInstance.PostInit();
            LibraryActorDataSkill.LibraryActorDataSkillInstance.PostInit();
            Quirk.LibraryQuirk.LibraryQuirkInstance.PostInit();
            LibraryStoryChoiceReplacement.LibraryStoryChoiceReplacementInstance.PostInit();
        }
    }
}
