/*
 * Adds no members; behaves as PopGraphicBase under its own type.
 */
namespace Assets.Code.UI
{
    public class VFXPopGraphic : PopGraphicBase
    {

    }
}
