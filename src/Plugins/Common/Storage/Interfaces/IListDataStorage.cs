/*
 * Generic list store contract. It combines index-based access, item and predicate lookups, and
 * upserts with optional logging flags. It also has bulk removal that returns a count or string
 * ids, explicit SaveData and ReloadData, and ExecuteWithLock for running an action. GetData and
 * ReloadData return read-only lists, while RemoveAllAndReturnIds returns a mutable List of
 * strings. UpdateItem takes a flag that chooses whether a missing match throws.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Plugins.Common.Storage.Interfaces
{
    public interface IListDataStorage<T>
    {
        IReadOnlyList<T> GetData();

        IReadOnlyList<T> GetData(Func<T, bool> filter);

        void SaveData();

        IReadOnlyList<T> ReloadData();

        int IndexOf(T item);

        void Insert(int index, T item);

        void Remove(int index);

        void Add(T item);

        void AddOrReplace(Func<T, bool> filter, T item, bool logAdd = false, bool logReplace = false);

        void AddOrUpdate(Func<T, bool> filter, T item, Action<T> updateFunc, bool logAdd = false, bool logUpdate = false);

        void Clear();

        bool Contains(T item);

        void CopyDataTo(T[] array, int arrayIndex);
        
        bool Remove(T item);

        int RemoveAll(Predicate<T> predicate);

        List<string> RemoveAllAndReturnIds(Func<T, bool> filter);

        int Count { get; }

        T Get(int index);

        void ExecuteWithLock(Action action);

        T FirstOrDefault(Func<T, bool> filter);

        T UpdateItem(Func<T, bool> filter, Action<T> updateFunc, bool throwExceptionIfNotFound = false);
    }
}
