/*
 * Keeps the loyalty data for each order in data.json through a FileListJsonStorage, looked up by
 * orderId. AddData replaces the first stored entry for the same order, so entries added through it
 * stay one per order. Once Dispose has started, reads return null, adds and removals do nothing,
 * and Update returns false.
 */
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.Plugins.Common.Storage;
using Resto.Front.Api.Plugins.Common.Storage.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Resto.Front.Api.ZenvoRia
{
    public class LanronorStorage : IDisposable
    {
        private static readonly PluginLogger _logger =
            new PluginLogger(nameof(LanronorStorage));

        private const string FileName = "data.json";

        /// <summary>
        /// 0 means live, 1 means disposing and 2 means disposed; any nonzero value counts as
        /// disposed.
        /// </summary>
        private int disposeState;

        private readonly FileListJsonStorage<LanronorData> storage =
            new FileListJsonStorage<LanronorData>(new FileListJsonStorageOptions(FileName));

        private bool IsDisposed => Volatile.Read(ref disposeState) != 0;

        public void Dispose()
        {
            // Only the first caller gets past this check, so the storage is disposed once; its
            // dispose writes the list to disk.
            if (Interlocked.CompareExchange(ref disposeState, 1, 0) != 0)
            {
                return;
            }
            try
            {
                storage.Dispose();
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, and the finally block still marks the
                // state as disposed.
                _logger.Error("Error on dispose", ex, nameof(Dispose));
            }
            finally
            {
                Interlocked.Exchange(ref disposeState, 2);
            }
        }

        public LanronorData GetData(Guid orderId)
        {
            if (IsDisposed)
            {
                return null;
            }

            // Returns the first match, or null when the order has no entry.
            return storage.GetData(x => x.orderId == orderId).FirstOrDefault();
        }

        public void AddData(LanronorData data)
        {
            if (IsDisposed)
            {
                return;
            }

            storage.AddOrReplace(x => x.orderId == data.orderId, data);
        }

        public bool Update(Guid orderId, Action<LanronorData> update)
        {
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            if (IsDisposed)
            {
                return false;
            }

            // Returns false when no entry matches the order, and the list is saved only when an
            // update ran.
            return storage.TryUpdateItem(x =>
               x.orderId == orderId,
               update);
        }

        public void RemoveData(Guid orderId)
        {
            if (IsDisposed)
            {
                return;
            }

            var toRemove = storage.GetData(x => x.orderId == orderId).FirstOrDefault();

            if (toRemove != null)
            {
                storage.Remove(toRemove);
            }
        }
    }
}
