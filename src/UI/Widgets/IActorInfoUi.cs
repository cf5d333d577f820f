/*
 * Actor UI identified by an unsigned actor GUID, with a toggle for its DOT panel.
 */
using Assets.Code.Actor;

using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    public interface IActorInfoUI
    {
        uint ActorGuid { get; }
        void SetDOTPanelActive(bool active);
    }
}
