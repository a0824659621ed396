/*
 * Adds DelaySavePauseSec, 0 unless given, to the file name and serializer settings passed on to
 * FileJsonStorageOptions. The value can only be set by the constructor.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.Plugins.Common.Storage.Models
{
    public class FileListJsonStorageOptions : FileJsonStorageOptions
    {
        public FileListJsonStorageOptions(string fileName, JsonSerializerSettings serializeSettings = null, int delaySavePauseSec = 0) : base(fileName, serializeSettings)
        {
            DelaySavePauseSec = delaySavePauseSec;
        }

        public int DelaySavePauseSec { get; private set; }
    }
}
