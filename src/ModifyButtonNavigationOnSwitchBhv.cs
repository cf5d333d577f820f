/*
 * Declares an empty MonoBehaviour that requires a UI Button on its GameObject.
 */
using UnityEngine;
using static UnityEngine.UI.Button;

[RequireComponent(typeof(UnityEngine.UI.Button))]
public class ModifyButtonNavigationOnSwitchBhv : MonoBehaviour
{
}
