using System;
using System.IO;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Resources
{
    /// <summary>
    /// A file of the session cache: the name the server gives it and the place where it is cached.
    /// </summary>
    public class Resource
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        public long Length { get; set; }

        public DateTime Timestamp { get; set; }

        public bool Exists { get; set; }

        public AsyncResourceStatus Status { get; set; }

        public static Resource GetResoure(string name, string directory)
        {
            return Create<Resource>(name, directory);
        }

        public void LoadInfo()
        {
            FileInfo info = new FileInfo(this.FullPath);
            this.Exists = info.Exists;
            this.Length = info.Exists ? info.Length : 0;
            this.Timestamp = info.Exists ? info.LastWriteTime : DateTime.MinValue;
        }

        /// <summary>
        /// Creates the resource; without a directory its place is set when the resource is updated.
        /// </summary>
        protected static T Create<T>(string name, string directory) where T : Resource, new()
        {
            T resource = new T();
            resource.Name = name;

            if (directory != null)
            {
                resource.FullPath = Path.Combine(directory, ResourceProvider.CleanUpFileName(name));
            }

            return resource;
        }
    }
}
