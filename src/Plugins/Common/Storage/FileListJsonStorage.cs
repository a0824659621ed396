using Resto.Front.Api.Plugins.Common.Consts;
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.Plugins.Common.Storage.Interfaces;
using Resto.Front.Api.Plugins.Common.Storage.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Resto.Front.Api.Plugins.Common.Storage
{
    /// <summary>
    /// Файловое JSON-хранилище для объектов списков, реализующих интерфейс <see cref="IListDataStorage{T}"/>
    /// </summary>
    public class FileListJsonStorage<T> : FileJsonStorage<List<T>>, IListDataStorage<T> where T : IStorageItem, new()
    {
        /// <summary>
        /// Every read and change works on the in-memory list under dataSync. The file is written
        /// only by SaveInternal, either at once or after DelaySavePauseSec when a delay is set.
        /// </summary>
        private readonly PluginLogger _logger = new PluginLogger($"{nameof(FileListJsonStorage<T>)}<{typeof(T).Name}>");
        private readonly object dataSync = new object();

        private List<T> data;
        private readonly int delayedSavePauseMs;
        /// <summary>
        /// Holds the pending delayed-save timer; it is null when none is scheduled.
        /// </summary>
        private Timer delayedSaveTimer;
        private int disposeState;

        private bool delaySave => delayedSavePauseMs > 0;

        /// <summary>
        /// Конструктор файлового JSON-хранилища для объектов списков, реализующих интерфейс <see cref="IListDataStorage{T}"/>
        /// </summary>
        /// <param name="options">Параметры JSON-хранилища для объектов списков, реализующих интерфейс <see cref="IListDataStorage{T}"/></param>
        public FileListJsonStorage(FileListJsonStorageOptions options) : base(options)
        {
            // Seconds become milliseconds, for example 5 gives 5000. Null options or a null delay
            // give 0, which means every change is saved at once.
            delayedSavePauseMs = (options?.DelaySavePauseSec ?? 0) * Time.SEC_TO_MS;
            // The file is read, and written back, as soon as the storage is created.
            ReloadData();
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Only the first Dispose proceeds. If disposal throws, the state goes back to 0 so
                // a later Dispose can try again.
                if (Interlocked.CompareExchange(ref disposeState, 1, 0) != 0)
                {
                    return;
                }

                if (disposing)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();
                Interlocked.Exchange(ref disposeState, 2);
            }
            catch (Exception ex)
            {
                _logger.Error("Error on dispose", ex, nameof(Dispose));
                Interlocked.Exchange(ref disposeState, 0);
            }
        }

        /// <summary>
        /// Освобождение управляемых ресурсов
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            // Disposing writes the data synchronously, dropping any pending delayed save.
            SaveInternal();
        }

        /// <summary>
        /// Освобождение неуправляемых ресурсов
        /// </summary>
        protected virtual void DisposeUnmanagedResources()
        {

        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private void SaveInternal()
        {
            if (delaySave)
            {
                // Takes the current timer out and disposes it, so a pending delayed save does not
                // run after this write. A later SaveData can then schedule a new one.
                Interlocked.CompareExchange(ref delayedSaveTimer, null, delayedSaveTimer)?.Dispose();
            }

            try
            {
                // Locks are taken as dataSync, then fileLock, both here and in ReloadData's Load.
                lock (dataSync)
                {
                    Save(data);
                }
            }
            catch (Exception e)
            {
                // Rethrown, so the change that called for this save is known to be unsaved.
                _logger.Error($"Error on save data to '{FilePath}'", e, nameof(SaveInternal));
                throw;
            }
        }


        /// <summary>
        /// Загрузка данных из хранилища
        /// </summary>
        /// <returns>Список данных</returns>
        public IReadOnlyList<T> GetData()
        {
            lock (dataSync)
            {
                // Returns a new list, so callers can enumerate it without holding the lock.
                return data.ToList();
            }
        }


        /// <summary>
        /// Загрузка отфильтрованного списка данных из хранилища
        /// </summary>
        /// <returns>Список данных</returns>
        public IReadOnlyList<T> GetData(Func<T, bool> filter)
        {
            lock (dataSync)
            {
                // The filter runs while dataSync is held, so a slow filter blocks all other
                // access.
                return data.Where(filter).ToList();
            }
        }


        /// <summary>
        /// Сохранение данных в хранилище данных
        /// </summary>
        public void SaveData()
        {
            if (!delaySave)
            {
                SaveInternal();
                return;
            }

            // With a delay, the timer is stored only when none is pending; otherwise the pending
            // save writes this change too and the new timer is dropped. SaveInternal clears it
            // before writing, and has logged a failure that the timer thread has no caller to tell.
            var timer = new Timer(_ => { try { SaveInternal(); } catch (Exception) { } }, null, delayedSavePauseMs, Timeout.Infinite);
            if (Interlocked.CompareExchange(ref delayedSaveTimer, timer, null) != null)
                timer.Dispose();
        }


        /// <summary>
        /// Перезагрузка данных из хранилища
        /// </summary>
        /// <returns>Список данных</returns>
        public IReadOnlyList<T> ReloadData()
        {
            lock (dataSync)
            {
                var loaded = Load();
                // Null entries from the file are dropped, and a missing or unreadable file starts
                // as an empty list.
                data = loaded == null ? new List<T>() : loaded.Where(a => a != null).ToList();
            }
            // The data is saved straight after loading, so a file that failed to deserialize is
            // overwritten with the empty list once Load has copied it aside. Nothing is lost when
            // this save fails, so its error is only logged.
            try { SaveData(); }
            catch (Exception) { }
            return GetData();
        }


        /// <summary>
        /// Определение индекса элемента в списке
        /// </summary>
        /// <param name="item">Элемент</param>
        /// <returns>Индекс</returns>
        public int IndexOf(T item)
        {
            lock (dataSync)
            {
                return data.IndexOf(item);
            }
        }

        
        /// <summary>
        /// Вставка данных по определенному индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <param name="item">Элемент</param>
        public void Insert(int index, T item)
        {
            lock (dataSync)
            {
                data.Insert(index, item);
            }
            SaveData();
        }

        /// <summary>
        /// Удаление элемента
        /// </summary>
        /// <param name="index">Индекс</param>
        public void Remove(int index)
        {
            lock (dataSync)
            {
                data.RemoveAt(index);
            }
            SaveData();
        }


        /// <summary>
        /// Добавление данных в список
        /// </summary>
        /// <param name="item">Элемент данных</param>
        public void Add(T item)
        {
            Add(item, true);
        }


        /// <summary>
        /// Добавление данных в список с возможностью не сохранять данные в хранилище
        /// </summary>
        /// <param name="item">Элемент данных</param>
        /// <param name="saveData">Сохранять данные в хранилище при добавлении</param>
        public void Add(T item, bool saveData)
        {
            lock (dataSync)
            {
                data.Add(item);
            }

            if (saveData)
            {
                SaveData();
            }
        }


        /// <summary>
        /// Добавление или обновление данных в списке
        /// </summary>
        /// <param name="filter">Условия обновления</param>
        /// <param name="item">Элемент данных</param>
        /// <param name="logAdd">Логировать добавление</param>
        /// <param name="logReplace">Логировать обновление</param>
        public void AddOrReplace(Func<T, bool> filter, T item, bool logAdd = false, bool logReplace = false)
        {
            lock (dataSync)
            {
                // Only the first match is replaced; further matches stay in the list.
                var i = data.FirstOrDefault(filter);
                if (i == null)
                {
                    if (logAdd)
                    {
                        _logger.Info($"Add item with storage Id: '{item.StorageId}'");
                    }
                }
                else
                {
                    if (logReplace)
                    {
                        _logger.Info($"Replace item with storage Id: '{i.StorageId}'");
                    }
                    // The old item is removed and the new one is appended, so a replaced item
                    // moves to the end of the list.
                    data.Remove(i);
                }
                
                data.Add(item);
            }

            SaveData();
        }


        /// <summary>
        /// Добавление или обновление данных в списке
        /// </summary>
        /// <param name="filter">Условия обновления</param>
        /// <param name="item">Элемент данных для добавления</param>
        /// <param name="updateFunc">Метод обновления существующего элемента</param>
        /// <param name="logAdd">Логировать добавление</param>
        /// <param name="logUpdate">Логировать обновление</param>
        public void AddOrUpdate(Func<T, bool> filter, T item, Action<T> updateFunc, bool logAdd = false, bool logUpdate = false)
        {
            lock (dataSync)
            {
                var i = data.FirstOrDefault(filter);
                if (i == null)
                {
                    if (logAdd)
                    {
                        _logger.Info($"Add item with storage Id: '{item.StorageId}'");
                    }
                    data.Add(item);
                }
                else
                {
                    if (logUpdate)
                    {
                        _logger.Info($"Update item with storage Id: '{i.StorageId}'");
                    }
                    // The existing item is changed in place and the item argument is ignored. That
                    // argument is used only when nothing matches.
                    updateFunc(i);
                    if (i is IUpdatedStorageItem updatedItem)
                    {
                        // Items implementing IUpdatedStorageItem are notified only after
                        // updateFunc has run.
                        updatedItem.WasUpdated();
                    }
                }
            }

            SaveData();
        }


        /// <summary>
        /// Очистка списка
        /// </summary>
        public void Clear()
        {
            Clear(true);
        }


        /// <summary>
        /// Очистка списка с возможнотью не сохранения в хранилище данных
        /// </summary>
        /// <param name="saveData">Сохранить данные в хранилище</param>
        public void Clear(bool saveData)
        {
            lock (dataSync)
            {
                data.Clear();
                if (saveData)
                {
                    // Unlike the other methods, this saves while still holding dataSync and skips
                    // any delay.
                    SaveInternal();
                }
            }
        }


        /// <summary>
        /// Проверка наличия данных в списке
        /// </summary>
        /// <param name="item">Элемент данных</param>
        public bool Contains(T item)
        {
            lock (dataSync)
            {
                return data.Contains(item);
            }
        }


        /// <summary>
        /// Копирование данных из списка
        /// </summary>
        /// <param name="array">Массив данных</param>
        /// <param name="arrayIndex">Индекс</param>
        public void CopyDataTo(T[] array, int arrayIndex)
        {
            lock (dataSync)
            {
                data.CopyTo(array, arrayIndex);
            }
        }


        /// <summary>
        /// Удаление конкретного элемента данных
        /// </summary>
        /// <param name="item">Элемент данных</param>
        public bool Remove(T item)
        {
            bool result;
            lock (dataSync)
            {
                result = data.Remove(item);
            }

            SaveData();

            return result;
        }


        /// <summary>
        /// Удаление всех элементов из списка
        /// </summary>
        /// <param name="filter">Фильтр, по которому элементы удаляются</param>
        /// <returns>Список идентификаторов удаленных элементов, т.е. идентификаторов</returns>
        public List<string> RemoveAllAndReturnIds(Func<T, bool> filter)
        {
            List<string> result;
            lock (dataSync)
            {
                result = data
                    .Where(filter)
                    .Select(i => i.StorageId)
                    .ToList();

                // When nothing matches, the empty list is returned and nothing is saved.
                if (result.Count == 0)
                {
                    return result;
                }

                // Removal goes by StorageId, so items that share an id with a matched item are
                // removed too. For example, two matches sharing ids with three items remove three
                // and log "3/2".
                var removeCount = data.RemoveAll(i => result.Contains(i.StorageId));
                if (removeCount != result.Count)
                {
                    _logger.Warn($"Not all items was removed ({removeCount}/{result.Count})");
                }
            }

            SaveData();

            return result;
        }

        /// <summary>
        /// Удаление всех элементов, соответствующих условию удаления
        /// </summary>
        /// <param name="predicate">Условие, которое должны удовлетворять удаляемые элементы.</param>
        public int RemoveAll(Predicate<T> predicate)
        {
            return RemoveAll(predicate, true);
        }


        /// <summary>
        /// Удаление всех элементов, соответствующих условию удаления, 
        /// </summary>
        /// <param name="predicate">Условие, которое должны удовлетворять удаляемые элементы.</param>
        /// <param name="saveData">Сохраняет данные в хранилище</param>
        public int RemoveAll(Predicate<T> predicate, bool saveData)
        {
            int removeCount;
            lock (dataSync)
            {
                removeCount = data.RemoveAll(predicate);
            }

            if (saveData)
            {
                SaveData();
            }

            return removeCount;
        }

        /// <summary>
        /// Размер списка
        /// </summary>
        public int Count
        {
            get
            {
                lock (dataSync)
                {
                    return data.Count;
                }
            }
        }


        /// <summary>
        /// Элемент списка по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        public T Get(int index)
        {
            lock (dataSync)
            {
                return data[index];
            }
        }


        /// <summary>
        /// Выполнение действия в блокировке
        /// </summary>
        /// <param name="action">Действие</param>
        public void ExecuteWithLock(Action action)
        {
            lock (dataSync)
            {
                // The action runs under dataSync. Monitor locks are re-entrant, so the action can
                // call this storage's other methods on the same thread.
                action();
            }
        }


        /// <summary>
        /// Загрузка первого элемента списка, удовлетворяющего условиям фильтра
        /// </summary>
        /// <param name="filter">Условия фильтра</param>
        public T FirstOrDefault(Func<T, bool> filter)
        {
            lock (dataSync)
            {
                return data.FirstOrDefault(filter);
            }
        }


        /// <summary>
        /// Загрузка первого элемента списка, удовлетворяющего условиям фильтра и обновления этого элемента
        /// </summary>
        /// <param name="filter">Условия обновления</param>
        /// <param name="updateFunc">Метод обновления существующего элемента</param>
        /// <param name="throwExceptionIfNotFound">Выбсрасывать исключение, если элемент не найден</param>
        public T UpdateItem(Func<T, bool> filter, Action<T> updateFunc, bool throwExceptionIfNotFound = false)
        {
            T itemToUpdate;
            lock (dataSync)
            {
                itemToUpdate = data.FirstOrDefault(filter);
                if (itemToUpdate == null)
                {
                    if (throwExceptionIfNotFound)
                    {
                        throw new KeyNotFoundException();
                    }
                    // When nothing is found and no exception is requested, null is returned and
                    // nothing is saved.
                    return itemToUpdate;
                }

                updateFunc(itemToUpdate);

                if (itemToUpdate is IUpdatedStorageItem updatedItem)
                {
                    updatedItem.WasUpdated();
                }
            }

            SaveData();
            // The updated item itself is returned, even when updateFunc changed fields the filter
            // checks.
            return itemToUpdate;
        }


        /// <summary>
        /// Обновление первого элемента списка, удовлетворяющего условиям фильтра
        /// </summary>
        /// <param name="filter">Условия обновления</param>
        /// <param name="updateFunc">Метод обновления существующего элемента</param>
        /// <param name="saveData">Сохранять данные в хранилище</param>
        /// <returns>Удалось ли обновить данные</returns>
        public bool TryUpdateItem(Func<T, bool> filter, Action<T> updateFunc, bool saveData = true)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (updateFunc == null)
            {
                throw new ArgumentNullException(nameof(updateFunc));
            }

            lock (dataSync)
            {
                var itemToUpdate = data.FirstOrDefault(filter);
                if (itemToUpdate == null)
                {
                    // A missing item is only logged. LanronorStorage.Update passes the false on
                    // to its caller.
                    _logger.Warn($"Nothing to update: item not found in '{FilePath}'");
                    return false;
                }

                updateFunc(itemToUpdate);

                if (itemToUpdate is IUpdatedStorageItem updatedItem)
                {
                    updatedItem.WasUpdated();
                }
            }

            // With saveData false, the change stays in memory until a later save or Dispose.
            if (saveData)
            {
                SaveData();
            }
            return true;
        }
    }
}
