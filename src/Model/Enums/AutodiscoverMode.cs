/*
 * Autodiscover state stored in ConfigClient; None is the zero default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum AutodiscoverMode
    {
        None,
        Success,
        Failed
    }
}
