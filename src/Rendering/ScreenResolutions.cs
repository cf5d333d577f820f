/*
 * An asset that lists the ScreenResolution assets the game supports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Rendering
{
    [Serializable]
    [CreateAssetMenu(fileName = "ScreenResolutions", menuName = "TalbeVik/Screen Resolutions", order = 0)]
    public class ScreenResolutions : ScriptableObject
    {
        [SerializeField]
        public List<ScreenResolution> screenResolutions;
    }
}
