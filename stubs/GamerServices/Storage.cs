// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage, written from the game's call sites.
// The Xbox storage device is not rebuilt: the one device is the user's data folder
// ($XDG_DATA_HOME, else ~/.local/share), and a container is a folder in it named after the title.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The user's data folder.
    /// </summary>
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        /// <summary>
        /// Opens (creating it if needed) the title's folder.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(root, titleName)).FullName);
        }
    }

    /// <summary>
    /// An open title folder on a storage device.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;
        private bool disposed;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Full path of the writable folder.
        /// </summary>
        public string Path
        {
            get
            {
                ObjectDisposedException.ThrowIf(disposed, this);
                return path;
            }
        }

        /// <summary>
        /// Closes the container.
        /// </summary>
        public void Dispose()
        {
            // This only marks the container closed. Files written under Path are already on disk,
            // unlike XNA on the Xbox 360, where disposing the container commits them.
            disposed = true;
        }
    }
}
