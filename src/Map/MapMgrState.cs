/*
 * Abstract map manager state with enter, exit and per-frame update hooks.
 */
namespace Assets.Code.Map {
    public abstract class MapMgrState {
        public abstract void OnEnter();
        public abstract void OnExit();
        public abstract void Update();
    }
}
