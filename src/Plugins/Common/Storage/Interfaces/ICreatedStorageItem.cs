/*
 * Storage item contract that adds a read-only Created timestamp with an offset.
 */
using System;

namespace Resto.Front.Api.Plugins.Common.Storage.Interfaces
{
    public interface ICreatedStorageItem : IStorageItem
    {
        DateTimeOffset Created { get; }
    }
}
