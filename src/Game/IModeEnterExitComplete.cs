namespace Assets.Code.Game
{
    /// <summary>
    /// Implement to hook into modes when either end. Implementors must also manually inject.
    /// Order of Notification:
    ///     Exit Start -> inject -> Enter Start -> inject -> Exit Complete -> inject -> Enter Complete
    ///     
    /// To Implement, Both Execute and Enter:
    /// 
    /// A::Awake/Start(N/A) -> B::Awake/Start(N/A) -> A::Exit Start -> B::Exit Start -> A::Enter Start -> B::Enter Start 
    /// -> A::Exit Complete -> B::Exit Complete -> A::Enter Complete -> B::Enter Complete -> A::Update...
    /// 
    /// If A was loaded, the next Exit point..
    /// A::Awake/Start(N/A) -> A::Exit Start -> A::Enter Start -> A::Exit Complete -> A::Enter Complete -> B::Awake/Start(N/A) -> A::Update...
    /// </summary>
    /// 
    public enum GameModeReceiverPriority
    {
        /// <summary>
        /// Receivers are notified from EARLIEST to LATEST.
        /// </summary>
        EARLIEST,
        EARLY,
        NORMAL,
        LATE,
        LATEST,
    }

    /// <summary>
    /// This is the Event before the Game Mode has started to be changed from the previous
    /// </summary>
    public interface IGameModeEnterAsyncPreStart
    {
        /// <param name="previousGameMode">Current mode</param>
        /// <param name="nextGameMode">Mode that will be loaded</param>
        /// <param name="isLoad">If the next mode is reloading the same mode</param>
        bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad);
    }

    /// <summary>
	/// This is the Event after the IGameModeExitComplete event has been fired, injected but before the IGameModeEnterComplete
	/// </summary>
	public interface IGameModeEnterComplete
    {
        /// <summary>
        /// Last in the order, after exit complete and injection.
        /// </summary>
        void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad);
    }

    /// <summary>
    /// Unlike the other overrides this one is internal, so only this assembly can change the enter
    /// complete order.
    /// </summary>
    internal interface IGameModeEnterCompletePriorityOverride
    {
        GameModeReceiverPriority GetGameModeEnterCompletePriority();
    }

    /// <summary>
	/// This is the Event after the IGameModeExitStart event has been fired, injected but before the IGameModeEnterComplete
	/// </summary>
	public interface IGameModeEnterStart
    {
        /// <summary>
        /// Runs after exit start and before exit complete.
        /// </summary>
        void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad);
    }

    public interface IGameModeEnterStartPriorityOverride
    {
        GameModeReceiverPriority GetGameModeEnterStartPriority();
    }

    /// <summary>
	/// This is the Event before the Game Mode has started to be changed from the previous
	/// </summary>
	public interface IGameModeExitAsyncPreStart
    {
        /// <summary>
        /// Runs before any mode change, alongside the enter pre start hook.
        /// </summary>
        bool GameModeExitAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode);
    }

    /// <summary>
	/// This is the Event after the previous module has loaded all resources
	/// </summary>
	public interface IGameModeExitComplete
    {
        /// <summary>
        /// Fires after the previous mode has finished loading its resources.
        /// </summary>
        void OnGameModeExitComplete(GameModeType exitingGameMode);
    }

    public interface IGameModeExitCompletePriorityOverride
    {
        GameModeReceiverPriority GetGameModeExitCompletePriority();
    }

    /// <summary>
	/// This is the first event that gets fired
	/// </summary>
	public interface IGameModeExitStart
    {
        /// <summary>
        /// First event of the transition.
        /// </summary>
        void OnGameModeExitStart(GameModeType exitingGameMode);
    }

    public interface IGameModeExitStartPriorityOverride
    {
        GameModeReceiverPriority GetGameModeExitStartPriority();
    }
}
