/*
 * Storage options that carry a required file name, fixed when the object is constructed.
 */
using System;

namespace Resto.Front.Api.Plugins.Common.Storage.Models
{
    public class FileStorageOptions : StorageOptions
    {
        public FileStorageOptions(string fileName)
        {
            // Both empty and null names throw ArgumentNullException, but a whitespace-only name is
            // accepted.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
