using System;

namespace Resto.Front.Api.ZenvoRia
{
    /// <summary>
    /// Per-order loyalty record kept in ListStorage: the order, its card and whether bonuses are
    /// redeemed.
    /// </summary>
    public class LanronorData : IStorageItem
    {
        public Guid orderId { get; set; }
        public Card card { get; set; }
        public bool redeem { get; set; }


    }
}
