/*
 * Wraps a bonus campaign web API. Each method builds a path under a campaign and card, hands it to
 * Get or to Send (a POST with a JSON body), then turns the reply text into a response object. Get
 * and Send share one pattern: a new WebClient per call, UTF-8, an X-API-KEY header and a base URL
 * from settings, logging of the URL and the reply, and failures reported through the out parameter
 * instead of as exceptions. Callers must check error first, because the wrappers return null
 * whenever error is non-empty.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.ZenvoRia.Properties;

namespace Resto.Front.Api.ZenvoRia
{
  public static partial class Lanronor
  {
    /// <summary>
    /// Shared by every request; each entry is tagged with the method name, so Get and Send entries
    /// can be told apart in the log.
    /// </summary>
    private static readonly PluginLogger _logger = new PluginLogger("Lanronor");
    
    public static GetCampaignsResponse GetCampaigns(out string error)
    {
      var json = Get("/v1/campaigns", out error);

      if (!string.IsNullOrEmpty(error))
        return null;

      return JsonConvert.DeserializeObject<GetCampaignsResponse>(json);
    }

    public static GetClientByCardResponse GetClientByCard(string campaign, string card, out string error)
    {
      var json = Get($"/v1/campaigns/{campaign}/cards/{card}", out error);

      if (!string.IsNullOrEmpty(error))
        return null;

      return JsonConvert.DeserializeObject<GetClientByCardResponse>(json);
    }

    /// <summary>
    /// Posts an accrual of sum for the card. No result is parsed, so the error text is the only
    /// outcome.
    /// </summary>
    internal static void Accumulation(string campaign, string card, decimal sum, out string error)
    {
        var accumulationResponse = Send($"/v1/campaigns/{campaign}/cards/{card}/accumulations",
            new
            {
              accumulation = new
              {
                propertyId = Settings.Default.propertyId.ToString(),
                calculateDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                amount = new { currency = "RUB", amount = sum },
                details = new
                {
                  bookingNumber = "",
                  comment = "-",
                  productKind = "Service"
                }
              }
            },
            out error);

        // A success with an empty body still counts as a failure here, so callers see a single
        // error string for both cases.
        if (string.IsNullOrEmpty(error) && string.IsNullOrEmpty(accumulationResponse))
            error = "Пустой ответ сервиса при начислении бонусов";
    }    
    /// <summary>
    /// Asks the service how many bonuses the card may spend on a purchase of sum; the reply is read
    /// into CalcResponse, whose bonuses holds the total and available counts.
    /// </summary>
    internal static CalcResponse Calculate(string campaign, string card, decimal sum, out string error)
    {
        // calculateDateTime is local time with its offset: zzz renders a machine three hours east
        // of UTC as +03:00, and the T is copied literally.
        var json = Send($"/v1/campaigns/{campaign}/cards/{card}/calculate-available-bonuses",
            new
            {
              calculation = new
              {
                propertyId = Settings.Default.propertyId.ToString(),
                calculateDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                product = new
                {
                  amount = new {currency = "RUB", amount = sum},
                  kind = "Service"
                }
              }
            },
            out error);

        if (!string.IsNullOrEmpty(error))
        return null;

        return JsonConvert.DeserializeObject<CalcResponse>(json);
    }

    internal static GetClientByPhoneResponse GetClientByPhone(string campaign, string phone, out string error)
    {
      var json = Get($"/v1/campaigns/{campaign}/cards/search?phone={phone}", out error);

      if (!string.IsNullOrEmpty(error))
        return null;

      return JsonConvert.DeserializeObject<GetClientByPhoneResponse>(json);
    }

    internal static object Redeem(string campaign, string transaction_id, string card, decimal sum, out string error)
    {
        // bonusAmount is cast to int, which truncates toward zero, so a sum of 150.75 sends 150
        // and -2.5 sends -2.
        var json = Send($"/v1/campaigns/{campaign}/cards/{card}/payments",
            new
            {
              payment = new
              {
                paymentId = transaction_id,
                bonusAmount = (int)sum,
                details = new
                {
                  comment = "Charges",
                  productKind = "Service"
                }
              }
            },
            out error);

        if (!string.IsNullOrEmpty(error))
        return null;

        // The payment reply is parsed with the same shape as the calculation reply and returned as
        // object.
        return JsonConvert.DeserializeObject<CalcResponse>(json);
    }

    /// <summary>
    /// On success, returns the body as text and sets error to null. On failure, returns null and
    /// sets error, and it catches every exception raised inside the try.
    /// </summary>
    private static string Get(string path, out string error)
    {
      try
      {
        using (var client = new WebClient())
        {
          client.Encoding = Encoding.UTF8;
          client.Headers.Add("X-API-KEY", Settings.Default.api_key);

          // Trimming both sides joins the base and the path with exactly one slash, whether or not
          // either already has one.
          var url = Settings.Default.server.TrimEnd('/') + "/" + path.TrimStart('/');

          _logger.Info("GET to URL: " + url, "Get");

          // A status outside the success range surfaces as a WebException, which is handled below.
          var responseText = client.DownloadString(url);

          _logger.Info("Response: " + responseText, "Get");

          error = null;
          return responseText;
        }
      }
      catch (WebException exc)
      {
        _logger.Error("WebException on request", exc, "Get");

        // Response is null when no HTTP reply arrived, for example on a timeout or a connection
        // failure; in that case the exception message becomes the error.
        var responseStream = exc.Response?.GetResponseStream();

        if (responseStream != null)
          using (var reader = new StreamReader(responseStream))
          {
            // The raw body is logged whole before ExtractErrorMessage narrows it to the message
            // field.
            error = reader.ReadToEnd();
            _logger.Error("WebException response: " + error, null, "Get");

            error = ExtractErrorMessage(error);
            return null;
          }

        error = exc.Message;
        return null;
      }
      catch (Exception exc)
      {
        _logger.Error("Error on send request", exc, "Get");

        error = exc.Message;
        return null;
      }
    }

    /// <summary>
    /// Same contract as Get, but it sends request serialized as JSON; UploadString without a method
    /// argument sends a POST.
    /// </summary>
    private static string Send(string path, object request, out string error)
    {
      try
      {
        using (var client = new WebClient())
        {
          client.Encoding = Encoding.UTF8;
          client.Headers.Add("X-API-KEY", Settings.Default.api_key);
          client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

          // Null properties are dropped, so a Redeem call with a null transaction_id posts a
          // payment with no paymentId key at all.
          var requestText = JsonConvert.SerializeObject(request, new JsonSerializerSettings
            {NullValueHandling = NullValueHandling.Ignore});

          var url = Settings.Default.server.TrimEnd('/') + "/" + path.TrimStart('/');

          _logger.Info("POST to URL: " + url, "Send");

          _logger.Info("Request: " + requestText, "Send");

          var responseText = client.UploadString(url, requestText);

          _logger.Info("Response: " + responseText, "Send");

          error = null;
          return responseText;
        }
      }
      catch (WebException exc)
      {
        _logger.Error("WebException on request", exc, "Send");

        var responseStream = exc.Response?.GetResponseStream();

        if (responseStream != null)
          using (var reader = new StreamReader(responseStream))
          {
            error = reader.ReadToEnd();
            _logger.Error("WebException response: " + error, null, "Send");

            error = ExtractErrorMessage(error);
            return null;
          }

        error = exc.Message;
        return null;
      }
      catch (Exception exc)
      {
        _logger.Error("Error on send request", exc, "Send");

        error = exc.Message;
        return null;
      }
    }

    /// <summary>
    /// The service's error body is JSON such as {"message": "..."}; that text is returned. A body
    /// that is not such JSON comes back whole.
    /// </summary>
    private static string ExtractErrorMessage(string body)
    {
      try
      {
        // For {"message":"Card not found"} this yields Card not found. A missing key, a non-string
        // value such as 5, or an empty string leaves the body as the result. A JSON array or
        // non-JSON text throws JsonReaderException, which is a JsonException and is caught below.
        var message = (JObject.Parse(body)["message"] as JValue)?.Value as string;
        return string.IsNullOrEmpty(message) ? body : message;
      }
      catch (JsonException)
      {
        return body;
      }
    }
  }
}
