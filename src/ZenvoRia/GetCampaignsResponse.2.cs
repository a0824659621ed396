/*
 * Shape of the JSON read by GetCampaigns: a list of items, each wrapping one campaign with its id,
 * its kind and a list of integer property ids.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.ZenvoRia
{
    public sealed class GetCampaignsResponse
    {
        public List<GetCampaignsResponseCampaignItem> campaigns { get; set; }
    }

    public sealed class GetCampaignsResponseCampaignItem
    {
        public GetCampaignsResponseCampaign campaign { get; set; }
    }

    public sealed class GetCampaignsResponseCampaign
    {
        public string campaignId { get; set; }
        public string kind { get; set; }
        /// <summary>
        /// These ids are integers here, while the calls in Lanronor send the configured propertyId
        /// as a string.
        /// </summary>
        public List<int> propertyIds { get; set; }
    }
}
