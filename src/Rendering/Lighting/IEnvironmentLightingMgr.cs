namespace Assets.Code.Rendering.Lighting
{
    public interface IEnvironmentLightingMgr
    {
        // Requirements for stack instance registration: 
        // It must exist as early into a scene as possible (and certainly before OnEnable cycle). 
        // Thats the most important thing here.
        void RegisterStackInstance(EnvironmentEffectsStackBhv instance);
        /// <summary>
        /// Unregister every instance that was registered, so the manager is not left holding
        /// destroyed stacks.
        /// </summary>
        void UnregisterStackInstance(EnvironmentEffectsStackBhv instance);

        /// <summary>
        /// Stacks are looked up by string id.
        /// </summary>
        void SetActiveStack(string id);
        /// <summary>
        /// id defaults to null, which appears to ask for the active or default stack.
        /// </summary>
        EnvironmentEffectsStackBhv GetStack(string id = null);
    }
}
