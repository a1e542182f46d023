using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// In a Single file there is the ability to store many lines(not many files).
    /// Just a Write(Stream) and a Read() all the lines.
    /// Each line is actually one physical piece of data (when encrypted).
    /// </summary>
    public class IsolatedStorageHelper : IDisposable
    {
        private const string DefaultStorageName = "ActiveTraderDefISO";

        /// <summary>
        /// Name of the storage file
        /// </summary>
        private string _storageName;

        /// <summary>
        /// Saving encrypted
        /// </summary>
        private bool _encrypt;

        /// <summary>
        /// Isolated Storage File
        /// </summary>
        private IsolatedStorageFile _isolatedStorage;

        /// <summary>
        /// Track dispose actions...
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Creates a instance of the
        /// For now it will always place the file in the same location
        /// </summary>
        /// <param name="storageName"></param>
        /// <param name="encrypt"></param>
        public IsolatedStorageHelper(string storageName = DefaultStorageName, bool encrypt = false)
        {
            // Null, empty or whitespace names go back to the default file, so such callers all
            // share one file.
            this._storageName = string.IsNullOrWhiteSpace(storageName) ? DefaultStorageName : storageName;
            this._encrypt = encrypt;
            // The store is per user and per assembly, so other assemblies cannot see the same
            // file.
            this._isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();
            this._disposed = false;
        }

        /// <summary>
        /// Implements IDispoable
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                // Only the reference is dropped; later Write and Read calls then do nothing.
                this._isolatedStorage = null;
                this._disposed = true;
            }
        }

        /// <summary>
        /// It will Overwrite the file with passed in string
        /// </summary>
        /// <param name="writeValue"></param>
        public void Write(string writeValue)
        {
            // No need to write if the file has been disposed..
            if (this._disposed || this._isolatedStorage == null)
            {
                return;
            }

            // FileMode.Create truncates, so each call replaces all existing lines with just this
            // one value.
            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(_storageName, System.IO.FileMode.Create, _isolatedStorage))
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileStream))
            {
                string valueOut = writeValue;

                // A null or whitespace value still truncates the file and leaves it empty.
                if (!string.IsNullOrWhiteSpace(valueOut))
                {
                    if (this._encrypt)
                    {
                        // The storage name doubles as the key, so renaming the file makes old
                        // encrypted content unreadable.
                        valueOut = CryptString.Encrypt(valueOut, _storageName);
                    }

                    // Have to Write LINE so that the read can know the the seperation between values...
                    sw.WriteLine(valueOut);
                }
            }
        }

        /// <summary>
        /// Read the file for the storage and return a IList<string> of values
        /// </summary>
        /// <returns></returns>
        public IList<string> Read()
        {
            List<string> values = new List<string>();

            // No need to read if the file has been disposed..
            if (this._disposed || this._isolatedStorage == null)
            {
                return values;
            }

            // Each line that does not return null from ReadLine gets added to values.
            // Therefore one line is a single bit of data (probably encrypted)
            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(_storageName, System.IO.FileMode.OpenOrCreate, _isolatedStorage))
            using (System.IO.StreamReader sr = new System.IO.StreamReader(fileStream))
            {
                while (!sr.EndOfStream)
                {
                    string valueIn = sr.ReadLine();
                    // Blank lines are skipped and never passed to Decrypt.
                    if (!string.IsNullOrWhiteSpace(valueIn))
                    {
                        if (this._encrypt)
                        {
                            valueIn = CryptString.Decrypt(valueIn, _storageName);
                        }

                        values.Add(valueIn);
                    }
                }
            }

            return values;
        }
    }
}
