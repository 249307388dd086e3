/*
 * The kind of a column's content, stored in ScreenColumn.DataType.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum DataType
    {
        Text,
        Number,
        Date,
        Picture
    }
}
