/*
 * Two display modes for a field; Normal is the zero default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum FieldDisplayMode
    {
        Normal,
        FunctionKeyx
    }
}
