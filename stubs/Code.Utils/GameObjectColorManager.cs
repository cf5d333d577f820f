// Stand-in for the maker's library Code.Utils: GameObjectColorManager, a component that sets one alpha on
// everything drawn under its object (UI graphics and sprites, inactive ones too) and remembers it.
using UnityEngine;
using UnityEngine.UI;

namespace Code.Utils
{
    public class GameObjectColorManager : MonoBehaviour
    {
        float? m_Alpha;

        public static GameObjectColorManager GetOrAddColorManager(GameObject obj)
        {
            var manager = obj.GetComponent<GameObjectColorManager>();
            return manager != null ? manager : obj.AddComponent<GameObjectColorManager>();
        }

        /// <summary>The alpha last set here; before that, the alpha of the first part drawn under the object.</summary>
        public float GetAlpha()
        {
            if (m_Alpha.HasValue) return m_Alpha.Value;
            var graphic = GetComponentInChildren<Graphic>(true);
            if (graphic != null) return graphic.color.a;
            var sprite = GetComponentInChildren<SpriteRenderer>(true);
            return sprite != null ? sprite.color.a : 1f;
        }

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
            foreach (var graphic in GetComponentsInChildren<Graphic>(true))
            {
                Color c = graphic.color;
                c.a = alpha;
                graphic.color = c;
            }
            foreach (var sprite in GetComponentsInChildren<SpriteRenderer>(true))
            {
                Color c = sprite.color;
                c.a = alpha;
                sprite.color = c;
            }
        }
    }
}
