/*
 * Pairs an order's Guid with a customer phone number for a check-in.
 */
using System;

namespace Resto.Front.Api.ZenvoRia
{
    public class CheckinRequest
    {
        public Guid orderId { get; set; }
        public string phone { get; set; }
    }
}
