/*
 * An image resource made with or without a cache directory; without one, UpdateResource sets its
 * path in the session cache.
 */
namespace ELVAZO.NetworkClient.Resources
{
    public class ResourceMultiSizeImage : Resource
    {
        public static ResourceMultiSizeImage GetResoure(string name)
        {
            return Create<ResourceMultiSizeImage>(name, null);
        }

        /// <summary>
        /// 'new' hides Resource.GetResoure, so the two-argument call also returns this type.
        /// </summary>
        public static new ResourceMultiSizeImage GetResoure(string name, string directory)
        {
            return Create<ResourceMultiSizeImage>(name, directory);
        }
    }
}
