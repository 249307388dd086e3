/*
 * An icon resource whose cache path is set only when ResourceProvider.UpdateResource loads it.
 */
namespace ELVAZO.NetworkClient.Resources
{
    public class ResourceIcon : Resource
    {
        public static ResourceIcon GetResoure(string name)
        {
            return Create<ResourceIcon>(name, null);
        }
    }
}
