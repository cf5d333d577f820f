/*
 * A resolution asset holding width, height and aspect ratio, with value equality so that separate
 * assets with the same three values compare equal.
 */
using UnityEngine;
using System;

namespace Assets.Code.Rendering
{
    [Serializable]
    [CreateAssetMenu(fileName = "ScreenResolution", menuName = "TalbeVik/Screen Resolution", order = 0)]
    public class ScreenResolution : ScriptableObject
    {
        [SerializeField]
        public int width = 1280;
        [SerializeField]
        public int height = 720;
        [SerializeField]
        public ResolutionAspectRatio aspectRatio;

        public override bool Equals(object obj)
        {
            return obj is ScreenResolution resolution &&
                   width == resolution.width &&
                   height == resolution.height &&
                   aspectRatio == resolution.aspectRatio;
        }

        /// <summary>
        /// Hashes the same three fields that Equals compares, keeping equal objects' hashes equal.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(width, height, aspectRatio);
        }
    }
}
