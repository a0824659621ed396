/*
 * Per-order record saved through the plugin storage interfaces. It is keyed by the text of the
 * order's Guid and keeps the card and whether redeem and accumulation happened.
 */
using System;
using Resto.Front.Api.Plugins.Common.Storage.Interfaces;

namespace Resto.Front.Api.ZenvoRia
{
  public class LanronorData : IStorageItem, Plugins.Common.Storage.Interfaces.IStorageItem
  {
    public string StorageId
    {
      get { return orderId.ToString(); }
    }

    public Guid orderId { get; set; }

    public Card card { get; set; }

    public bool redeem { get; set; }
    public bool accumulated { get; set; }
  }
}
