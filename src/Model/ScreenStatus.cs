/*
 * Holds one status text, kept in SessionData.Status.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenStatus
    {
        public string Text { get; set; }
    }
}
