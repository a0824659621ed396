/*
 * Gets front credentials from an IOperationService, by user when one is given and otherwise by
 * PIN. The overload without a service uses PluginContext.Operations. An authentication failure is
 * logged and then rethrown.
 */
using Resto.Front.Api.Data.Security;
using System;
using Resto.Front.Api.Plugins.Common.Logger;

namespace Resto.Front.Api.Plugins.Common.Helpers
{
    public static class CredentialsHelper
    {
        private static readonly PluginLogger _logger = new PluginLogger(nameof(CredentialsHelper));

        public const string DefaultPin = "12344321";

        public static ICredentials GetCredentials(string pin = null, IUser user=null)
        {
            return GetCredentials(PluginContext.Operations, pin, user);
        }

        public static ICredentials GetCredentials(IOperationService operations, string pin = null, IUser user = null)
        {
            if (operations is null)
            {
                throw new ArgumentNullException(nameof(operations));
            }
            
            // A null, empty or whitespace pin falls back to DefaultPin. The resulting value is
            // used only when user is null.
            var resultPin = string.IsNullOrWhiteSpace(pin) ? DefaultPin : pin;

            try
            {
                // A user takes precedence, so the pin argument is ignored and a fresh Guid is
                // generated for each call.
                if (user != null)
                {
                    return operations.AuthenticateByUser(user, Guid.NewGuid());
                }
                else
                {
                    return operations.AuthenticateByPin(resultPin);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to get iikoFront credentials", ex);
                // The bare throw keeps the original stack trace for the caller after the error has
                // been logged.
                throw;
            }
        }
    }
}
