// Stand-in for Coffee.UIEffects: UIShiny, a UI shine effect that keeps its enabled state and draws nothing.
using UnityEngine;

namespace Coffee.UIEffects
{
    public class UIShiny : MonoBehaviour
    {
    }
}
