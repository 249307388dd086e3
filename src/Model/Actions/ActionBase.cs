/*
 * An empty common base for the actions that a view returns and that events carry.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public abstract class ActionBase
    {
    }
}
