/*
 * Nested shapes for the campaigns list that GetCampaigns deserializes: each list item wraps one
 * campaign, which carries its id, its kind and a list of integer property ids.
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
    public List<int> propertyIds { get; set; }
  }
}
