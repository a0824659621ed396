using Newtonsoft.Json;
using Resto.Front.Api.Plugins.Common.Json;

namespace Resto.Front.Api.Plugins.Common.Storage.Models
{
    /// <summary>
    /// Настройки хранилища больших данных, хранимых в JSON
    /// </summary>
    public class FileJsonStorageOptions : FileStorageOptions
    {
        /// <summary>
        /// Настройки сериализации JSON хранилища
        /// </summary>
        public JsonSerializerSettings SerializeSettings { get; private set; } = JsonSettings.Default;


        /// <summary>
        /// Конструктор настроек хранилища больших данных, хранимых в JSON
        /// </summary>
        /// <param name="fileName">Имя файла. Если расширение отличается от .json, то оно будет заменено.</param>
        /// <param name="serializeSettings">Настройки сериализации JSON хранилища</param>
        public FileJsonStorageOptions(string fileName, JsonSerializerSettings serializeSettings = null)
            : base(fileName)
        {
            // A null argument falls back to JsonSettings.Default. FileJsonStorage then uses these
            // settings in place of its own indented default whenever they are non-null.
            SerializeSettings = serializeSettings ?? JsonSettings.Default;
        }
    }
}
