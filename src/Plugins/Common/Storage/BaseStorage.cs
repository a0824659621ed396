using System;
using Resto.Front.Api.Plugins.Common.Storage.Models;

namespace Resto.Front.Api.Plugins.Common.Storage
{
    /// <summary>
    /// Реализует базовое хранилище с загрузкой и сохранением данных
    /// </summary>
    /// <typeparam name="T">Тип хранимых данных</typeparam>
    public abstract class BaseStorage<T> where T : class, new()
    {
        /// <summary>
        /// Параметры хранилища
        /// </summary>
        protected readonly StorageOptions Options;


        /// <summary>
        /// Конструктор базового хранилища, требует на вход <paramref name="options"/>
        /// </summary>
        protected BaseStorage(StorageOptions options)
        {
            // Options are required. A null argument fails at construction rather than at the first
            // load or save.
            Options = options ?? throw new ArgumentNullException(nameof(options));
        }


        /// <summary>
        /// Загрузка данных из хранилища
        /// </summary>
        protected abstract T Load();

        /// <summary>
        /// Сохранение элемента данных в хранилище
        /// </summary>
        protected abstract void Save(T data);
    }
}
