/*
 * Storage item contract with a non-nullable Updated timestamp and a WasUpdated method.
 */
using System;

namespace Resto.Front.Api.Plugins.Common.Storage.Interfaces
{
    public interface IUpdatedStorageItem : IStorageItem
    {
        DateTimeOffset Updated { get; }

        void WasUpdated();
    }
}
