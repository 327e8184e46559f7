// Stand-in for the Windows Runtime's Windows.Storage and Windows.Storage.Streams, which no package
// registry serves here. Folders, files and streams are backed by System.IO.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        Task<bool> FlushAsync();
        void Seek(ulong position);
    }

    public class InMemoryRandomAccessStream : IRandomAccessStream
    {
        private readonly Stream stream;

        public InMemoryRandomAccessStream() : this(new MemoryStream())
        {
        }

        internal InMemoryRandomAccessStream(Stream stream)
        {
            this.stream = stream;
        }

        public async Task<bool> FlushAsync()
        {
            await stream.FlushAsync();
            return true;
        }

        public void Seek(ulong position)
        {
            stream.Seek((long)position, SeekOrigin.Begin);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting = 1
    }

    public enum FileAccessMode
    {
        ReadWrite = 1
    }

    public sealed class StorageFile
    {
        private readonly string path;

        internal StorageFile(string path)
        {
            this.path = path;
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            IRandomAccessStream stream = new InMemoryRandomAccessStream(new FileStream(path, FileMode.Open, FileAccess.ReadWrite));
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            File.Delete(path);
            return Task.CompletedTask;
        }
    }

    public sealed class StorageFolder
    {
        private readonly string path;

        private StorageFolder(string path)
        {
            this.path = path;
        }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("No such folder.", path);
            }
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            // ReplaceExisting, the only option here: an existing file is emptied.
            var filePath = Path.Combine(path, desiredName);
            File.Create(filePath).Dispose();
            return Task.FromResult(new StorageFile(filePath));
        }
    }
}
