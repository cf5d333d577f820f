namespace Assets.Code.UI.Dragging
{
    /// <summary>
    /// Empty payload type; derived types carry the data each slot needs.
    /// </summary>
    public class DragElementData
    {
    }
}
