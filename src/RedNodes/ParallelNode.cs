namespace Assets.Code.RedNodes
{
    using Assets.Code.RedNodes.Attributes;
    using UnityEngine;

    /// <summary>
    /// For signifying in your graph that your story moment is the result of several story moments occuring
    /// simultaneously.
    /// </summary>
    [RedNodeAttribute("#698bcb", RedNodeGraphType.STORY, RedNodeGraphType.BANTER)]
    public class ParallelNode : RedNode
    {
    }
}
