/*
 * Keeps one object of type T in a JSON file inside the plugin data storage directory, serialized
 * with indented formatting unless the options supply other settings. Load and Save both take the
 * same per-instance lock and hand off to private helpers, so one instance never reads while it
 * writes. Loading returns null when the file is missing, cannot be read, is empty or fails to
 * deserialize, and a new T when the JSON holds only null. Saving writes a .tmp sibling and then
 * moves it over the target, so a failed write leaves the existing file as it was.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api.Plugins.Common.Json;
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.Plugins.Common.Storage.Models;

namespace Resto.Front.Api.Plugins.Common.Storage
{
    /// <summary>
    /// Хранилище данных в файле JSON
    /// </summary>
    /// <typeparam name="T">Тип объекта типизированного хранилища</typeparam>
    public abstract class FileJsonStorage<T> : BaseStorage<T> where T : class, new()
    {
        private const string TempFileSuffix = ".tmp";
        private const string UnreadableFileSuffix = ".bak";
        /// <summary>
        /// The log name carries the element type, for example "FileJsonStorage&lt;List&gt;" with a
        /// closed type name, so several storages can be told apart in the log.
        /// </summary>
        private readonly PluginLogger _logger = new PluginLogger($"{nameof(FileJsonStorage<T>)}<{typeof(T).Name}>");
        protected readonly string FilePath;
        /// <summary>
        /// Guards only this instance; other instances or processes that open the same path are not
        /// covered by it.
        /// </summary>
        private readonly object fileLock = new object();

        /// <summary>
        /// Свойства сериализации
        /// </summary>
        protected readonly JsonSerializerSettings SerializeSettings = JsonSettings.WithFormatting(JsonSettings.Default, Formatting.Indented);


        /// <summary>
        /// Конструктор типизированного файлового JSON хранилища
        /// </summary>
        /// <param name="options">Параметры типизированного файлового JSON хранилища</param>
        public FileJsonStorage(FileJsonStorageOptions options) : base(options)
        {
            // Settings from the options win; the indented default is kept only when the options
            // carry none.
            SerializeSettings = options.SerializeSettings ?? SerializeSettings;
            // Any directory part is dropped, so "sub/data" becomes "data" and the file always
            // lands in the data storage directory.
            var fileName = Path.GetFileName(options.FileName);
            var ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
            {
                // A bare name gets the extension appended: "data" becomes "data.json".
                fileName = Path.GetFileNameWithoutExtension(fileName) + ".json";
            }

            ext = Path.GetExtension(fileName);
            // Another extension such as "data.txt" is kept as given and only produces a warning.
            if (ext != ".json")
            {
                _logger.Warn($"File path extension: {ext ?? "<NULL>"} is not '.json'");
            }

            FilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), fileName);
            _logger.Info($"Created. FilePath: '{FilePath}'");
        }


        /// <summary>
        /// Загрузка данных из файлового JSON хранилища
        /// </summary>
        protected override T Load()
        {
            lock (fileLock)
            {
                return LoadFile();
            }
        }

        /// <summary>
        /// Сохранение данных в файловом JSON хранилище
        /// </summary>
        protected override void Save(T data)
        {
            lock (fileLock)
            {
                SaveFile(data);
            }
        }


        private T LoadFile()
        {
            // Null rather than a new T, so the caller picks the default;
            // FileListJsonStorage.ReloadData turns null into an empty list.
            if (!File.Exists(FilePath))
            {
                return null;
            }

            string json;
            try
            {
                json = File.ReadAllText(FilePath);
            }
            catch (Exception e)
            {
                _logger.Error($"Error on read data from file '{FilePath}'", e);
                // A read failure is logged and then treated the same as a missing file.
                return null;
            }

            if (string.IsNullOrEmpty(json))
            {
                // An empty file returns null without any log entry.
                return null;
            }

            try
            {
                var data = JsonConvert.DeserializeObject<T>(json, SerializeSettings);
                // The JSON text "null" deserializes to null, which is replaced by a fresh T
                // instead of being returned.
                if (data is null)
                {
                    _logger.Warn($"File '{FilePath}' contains no data, empty storage data is used");
                    return new T();
                }

                return data;
            }
            catch (Exception e)
            {
                _logger.Error($"Error on deserialize data from file '{FilePath}' to object '{typeof(T).Name}'", e);
                // The next save replaces the file, so its content is first copied aside, for
                // example to data.json.bak.
                try { File.Copy(FilePath, FilePath + UnreadableFileSuffix, true); }
                catch (Exception copyError) { _logger.Error($"Error on copy unreadable file '{FilePath}'", copyError); }
                return null;
            }
        }


        private void SaveFile(T data)
        {
            // For "data.json" the temporary file is "data.json.tmp".
            var tempFilePath = FilePath + TempFileSuffix;
            try
            {
                var serializedData = data.ToJson(SerializeSettings);
                File.WriteAllText(tempFilePath, serializedData);
                // File.Replace needs the target to exist, so the first save moves the temp file
                // into place instead; the null argument means no backup copy is made.
                if (File.Exists(FilePath))
                {
                    File.Replace(tempFilePath, FilePath, null);
                }
                else
                {
                    File.Move(tempFilePath, FilePath);
                }
                _logger.Info($"Data saved to file '{FilePath}'");
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown, so callers learn that the data did not reach
                // disk.
                _logger.Error($"Error on save data to file '{FilePath}'", e);
                throw;
            }
            finally
            {
                // After a successful Replace or Move the temp file no longer exists, so this only
                // removes what a failed save left behind.
                DeleteTempFile(tempFilePath);
            }
        }


        /// <summary>
        /// Failures here are logged and swallowed, so cleanup cannot hide the save's own result or
        /// exception.
        /// </summary>
        private void DeleteTempFile(string tempPath)
        {
            try
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
            catch (Exception e)
            {
                _logger.Error("Error on delete temporary storage file", e);
            }
        }
    }
}
