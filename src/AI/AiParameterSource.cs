
/*
 * Declares AiParameterSource as a plain class with no members.
 */
namespace Assets.Code.AI
{
    public class AiParameterSource 
    {
    }
}
