/*
 * Target of GetClientByPhone's parse: each matched card is wrapped in a list element.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.ZenvoRia
{
  public class GetClientByPhoneResponse
  {
    public List<CardListElement> cards { get; set; }
  }
}
