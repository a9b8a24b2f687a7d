#region Using Statements
using System;
using System.IO;
using System.Threading;
#endregion

// Stands in for Microsoft.Xna.Framework.Storage of XNA 4.0, which MonoGame lacks: a storage device is a
// per-user save folder on disk (APHELION_SAVE_DIR, else <LocalApplicationData>/Aphelion) and a container
// is a folder inside it. The asynchronous calls complete at once and run their callback.
namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The per-user save folder.
    /// </summary>
    public sealed class StorageDevice
    {
        readonly string path;

        StorageDevice(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// True while the save folder can be used (it is created when missing).
        /// </summary>
        public bool IsConnected
        {
            get
            {
                Directory.CreateDirectory(path);
                return true;
            }
        }

        /// <summary>
        /// Picks the save folder; no selector is shown.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string dir = Environment.GetEnvironmentVariable("APHELION_SAVE_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Aphelion");
            }
            return StorageResult.Complete(new StorageDevice(dir), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((StorageResult)result).Value;
        }

        /// <summary>
        /// Opens the folder named displayName inside the save folder.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return StorageResult.Complete(new StorageContainer(Path.Combine(path, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((StorageResult)result).Value;
        }
    }

    /// <summary>
    /// A folder of save files.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Names of the files in the container, relative to it.
        /// </summary>
        public string[] GetFileNames()
        {
            return Array.ConvertAll(Directory.GetFiles(path), Path.GetFileName);
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(path, file), fileMode);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An operation that completed synchronously.
    /// </summary>
    sealed class StorageResult : IAsyncResult
    {
        public object Value;
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            StorageResult result = new StorageResult { Value = value, AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }
}
