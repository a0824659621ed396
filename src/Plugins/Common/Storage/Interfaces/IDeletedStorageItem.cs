/*
 * Storage item contract with a nullable Deleted timestamp and a WasDeleted method.
 */
using System;

namespace Resto.Front.Api.Plugins.Common.Storage.Interfaces
{
    public interface IDeletedStorageItem : IStorageItem
    {
        DateTimeOffset? Deleted { get; }

        void WasDeleted();
    }
}
