/*
 * Reply of GetClientByPhone: one phone search can match several cards, hence a list.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.ZenvoRia
{
    public class GetClientByPhoneResponse
    {
        public List<CardListElement> cards { get; set; }
    }
}
