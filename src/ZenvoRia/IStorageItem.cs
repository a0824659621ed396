/*
 * Contract for stored items, each tied to one order by its id.
 */
using System;

namespace Resto.Front.Api.ZenvoRia
{
    public interface IStorageItem
    {
        Guid orderId { get; set; }
    }
}
