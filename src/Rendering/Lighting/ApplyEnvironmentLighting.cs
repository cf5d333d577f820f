/*
 * Logs a deprecation notice naming this GameObject, then applies the lighting data of m_From to it
 * once at Start; m_From must be assigned, since its Data is read without a null check.
 */
using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    public class ApplyEnvironmentLighting : MonoBehaviour
    {
        private float m_LastBlendValue = -1;

        [SerializeField]
        private EnvironmentLightingContainer m_From;

        [SerializeField]
        private EnvironmentLightingContainer m_To;

        [SerializeField, Range(0, 1)]
        private float m_Blend;

        private void Start()
        {
            Debug.Log("ApplyEnvironmentLighting found in " + gameObject.name + " this is deprecated");
            m_From.Data.Apply(gameObject);
        }

        private void LateUpdate()
        {
        }
    }
}
