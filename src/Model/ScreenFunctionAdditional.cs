/*
 * A function element that adds nothing to ScreenFunction but its own type.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionAdditional : ScreenFunction
    {
    }
}
