/*
 * Screen lifecycle states, from None through Opening and Open to Closing and Closed.
 */
using UnityEngine;

namespace Assets.Code.UI.Screens
{
    public enum UiScreenState
    {
        None,
        Opening,
        Open,
        Closing,
        Closed
    }
}
