/*
 * Contract for AI nodes that receive runner data and signal follow-on updates.
 */
namespace Assets.Code.AI
{
    public interface IAiNode
    {
        void SetAiRunnerData(AiRunnerData aiNodeData);
        bool GetUpdateNextNodeAfterFinish();
    }
}
