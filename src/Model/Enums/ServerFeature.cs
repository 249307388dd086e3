/*
 * Features a server may offer: batch load and config cloud storage.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ServerFeature
    {
        BatchLoad,
        ConfigCloudStorage
    }
}
