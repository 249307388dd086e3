/*
 * Load state of an asynchronous resource; None is the zero default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum AsyncResourceStatus
    {
        None,
        Pending,
        Success,
        LoadError
    }
}
