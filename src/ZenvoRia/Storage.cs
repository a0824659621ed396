/*
 * Keeps one object of type T as JSON in a file under the plugin's data storage directory, with a
 * list of order-keyed items layered on top. Storage<T> loads the file once in its constructor and
 * falls back to a new T when the file is missing or deserializes to null. Changes then live in
 * memory until Save rewrites the whole file. ListStorage<T> holds a Storage of List<T> and finds
 * or removes items by their orderId.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Front.Api.ZenvoRia
{
    public class Storage<T>
       where T : class, new()
    {
        private String filename;
        private T data;

        /// <summary>
        /// Held only around the file write in Save.
        /// </summary>
        Object lock_obj = new object();
        public Storage(String filename) {
            this.filename = filename;
            string fullPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), filename);
            if (!File.Exists(fullPath))
            {
                data = new T();
            }
            else
            {
                data = JsonConvert.DeserializeObject<T>(File.ReadAllText(fullPath));
                if (data == null)
                {
                    data = new T();
                }
            }
            // Writing back at once creates the file on first use, so it exists after construction.
            this.Save();
        }
        public void Save() {
            lock(lock_obj) {
                File.WriteAllText(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), filename), JsonConvert.SerializeObject(data));
            }
        }
        public void RemoveAllData() {
            // Replaces the object rather than clearing it, so references taken earlier from
            // GetData still point to the old data.
            data = new T();
            this.Save();
        }

        public T GetData() {
            // Returns the live object, not a copy; edits made through it are written by the next
            // Save.
            return data;
        }
    }

    public class ListStorage<T>
        where T:IStorageItem
    {
        Storage<List<T>> storage;
        public ListStorage(string filename) {
            storage = new Storage<List<T>>(filename);
        }

        /// <summary>
        /// With sync true the whole list is saved and Sync runs for item.orderId. With sync false
        /// the item stays only in memory until a later Save.
        /// </summary>
        public void AddData(T item, bool sync = true) {
            storage.GetData().Add(item);
            if (sync)
            {
                this.Save(item.orderId);
            }
        }
        public void RemoveData(Guid OrderId)
        {
            // Removes every entry with that orderId, duplicates included, then saves without
            // calling Sync.
            storage.GetData().RemoveAll((a) => { return a.orderId == OrderId; });
            this.Save();
        }

        internal T GetData(Guid OrderId)
        {
           // AddData accepts duplicate orderIds, so the most recently added match wins; the
           // default of T is returned when none match.
           return storage.GetData().LastOrDefault((a) => { return a.orderId == OrderId; });
        }

        internal List<T> GetAllData() {
            return storage.GetData();
        }

        public void Sync(Guid orderId) {
            
        }

        public void Save(Guid? orderId=null) {
            storage.Save();
            if (orderId != null) this.Sync(orderId.Value);
        }

        internal void RemoveAllData()
        {
            // Lists obtained earlier from GetAllData keep their old contents.
            storage.RemoveAllData();
        }
    }
}
