using Assets.Code.UI.Events;

namespace Assets.Code.UI
{
    /// <summary>
    /// Class to listen and spawn Actor Icons
    /// </summary>
    public class PopIconSpawnerBhv : Assets.Code.Combat.Presentation.SimplePopGraphicSpawnerBhv<EventPopIcon, PopIconInstanceBhv>
    {
        /// <summary>
        /// Forwards only the sprite reference; the icon loads the image itself.
        /// </summary>
        protected override void Populate(EventPopIcon evt, PopIconInstanceBhv popComponent)
        {
            popComponent.Populate(evt.m_ReferenceSprite);
        }
    }
}
