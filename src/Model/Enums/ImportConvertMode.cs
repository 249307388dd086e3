/*
 * The conversion choice carried by BinaryFileRequestedEventArgs; None is the zero default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ImportConvertMode
    {
        None,
        Plus,
        MSExcel
    }
}
