/*
 * Pairs an order identifier with a phone number string.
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
