/*
 * Writes plugin log lines to PluginContext.Log and prefixes each one with "[className:caller]".
 * The class name is fixed per instance, and the compiler fills in caller through CallerMemberName.
 * Order overloads append a short tag built from an IOrder, an IKitchenOrder or a bare id, with the
 * id shortened by ToTrimString. Overloads that omit the exception forward to the full ones and
 * hand on their caller value. Warn folds the exception text into the message, while Error passes
 * the exception to the host logger separately.
 */
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using System;
using System.Runtime.CompilerServices;
using Resto.Front.Api.Plugins.Common.Extensions;

namespace Resto.Front.Api.Plugins.Common.Logger
{
    public class PluginLogger
    {
        /// <summary>
        /// Set once in the constructor and used in every prefix. A null name prints as empty inside
        /// the brackets.
        /// </summary>
        private readonly string className;

        public PluginLogger(string className)
        {
            this.className = className;
        }

        /// <summary>
        /// A call from Start on a logger built with "Sync" writes "[Sync:Start] message".
        /// </summary>
        public void Info(string message, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {message}");
        }

        /// <summary>
        /// A Guid always gets a tag, e.g. "Loaded (O-" plus the trimmed id and ")".
        /// </summary>
        public void InfoOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
        }

        /// <summary>
        /// A null orderId logs the message alone, without any tag.
        /// </summary>
        public void InfoOrder(string message, Guid? orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
        }

        /// <summary>
        /// A null order leaves the message unchanged. Otherwise the order's Number and trimmed id
        /// are appended in parentheses.
        /// </summary>
        public void InfoOrder(string message, IOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}");
        }

        /// <summary>
        /// Logs only the prefix. BuildMessageWithOrder gets no order and returns the empty message,
        /// so the line ends in a space.
        /// </summary>
        public void InfoCallerOnly([CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrder("")}");
        }

        /// <summary>
        /// With an order, the text is just the order tag. With a null order, only the prefix is
        /// written.
        /// </summary>
        public void InfoOrderCallerOnly(IOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrder("", order)}");
        }

        /// <summary>
        /// A Guid always yields a tag, so the line reads "[className:caller] O-" followed by the
        /// trimmed id.
        /// </summary>
        public void InfoOrderIdCallerOnly(Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrderId("", orderId)}");
        }

        /// <summary>
        /// Kitchen orders use the "KO #" tag instead of "O #", so both kinds can be told apart in
        /// one log.
        /// </summary>
        public void InfoKOrder(string message, IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}");
        }

        /// <summary>
        /// A null kitchen order leaves just the prefix and a trailing space.
        /// </summary>
        public void InfoKOrderCallerOnly(IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrder("", order)}");
        }

        /// <summary>
        /// Tags the bare id as "KO-" plus the trimmed id.
        /// </summary>
        public void InfoKOrderId(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}");
        }

        /// <summary>
        /// The text after the prefix is only the "KO-" id tag.
        /// </summary>
        public void InfoKOrderIdCallerOnly(Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrderId("", orderId)}");
        }

        /// <summary>
        /// The exception is converted to text with its ToString and appended after ". Ex: ", so the
        /// stack trace ends up inside the warning text. Without an exception nothing is appended.
        /// </summary>
        public void Warn(string message, Exception ex = null, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {message}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        /// <summary>
        /// Passes caller on explicitly, because leaving it out would make the compiler insert
        /// "WarnOrder" and hide the real call site. Every short overload below that forwards with a
        /// null exception relies on the same rule.
        /// </summary>
        public void WarnOrder(string message, IOrder order, [CallerMemberName] string caller = "")
        {
            WarnOrder(message, order, null, caller);
        }

        public void WarnOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            WarnOrder(message, orderId, null, caller);
        }

        /// <summary>
        /// A null id still logs, falling back to the bare message.
        /// </summary>
        public void WarnOrder(string message, Guid? orderId, [CallerMemberName] string caller = "")
        {
            WarnOrder(message, orderId, null, caller);
        }

        public void WarnKOrder(string message, IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            WarnKOrder(message, order, null, caller);
        }

        public void WarnKOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            WarnKOrder(message, orderId, null, caller);
        }

        /// <summary>
        /// Uses the same ". Ex: " suffix as Warn, placed after the order tag.
        /// </summary>
        public void WarnOrder(string message, IOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnOrder(string message,  Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        /// <summary>
        /// A null id gives the message and optional exception text without any order tag.
        /// </summary>
        public void WarnOrder(string message, Guid? orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        /// <summary>
        /// Kitchen-order variant, with the tag built by BuildMessageWithKitchenOrder.
        /// </summary>
        public void WarnKOrder(string message, IKitchenOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnKOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        /// <summary>
        /// When present, the exception goes to Log.Error as its own argument instead of being
        /// folded into the text as Warn does. The host logger then decides how it is rendered.
        /// </summary>
        public void Error(string message, Exception ex = null, [CallerMemberName] string caller = "")
        {
            if (ex == null)
            {
                PluginContext.Log.Error($"[{className}:{caller}] {message}");
            }
            else
            {
                PluginContext.Log.Error($"[{className}:{caller}] {message}", ex);
            }
        }

        /// <summary>
        /// Forwards with a null exception, so the text-only branch of the full overload runs.
        /// </summary>
        public void ErrorOrder(string message, IOrder order, [CallerMemberName] string caller = "")
        {
            ErrorOrder(message, order, null, caller);
        }

        public void ErrorKOrder(string message, IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            ErrorKOrder(message, order, null, caller);
        }

        public void ErrorOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            ErrorOrder(message, orderId, null, caller);
        }

        public void ErrorOrder(string message, Guid? orderId, [CallerMemberName] string caller = "")
        {
            ErrorOrder(message, orderId, null, caller);
        }

        public void ErrorKOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            ErrorKOrder(message, orderId, null, caller);
        }

        /// <summary>
        /// Both branches build the same text and differ only in whether the exception object is
        /// passed along.
        /// </summary>
        public void ErrorOrder(string message, IOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}");
            }
            else
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}", ex);
            }
        }

        /// <summary>
        /// Same split as above, with the tag built from a bare order id.
        /// </summary>
        public void ErrorOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
            }
            else
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}", ex);
            }
        }

        /// <summary>
        /// A null id drops the tag, and the exception split still applies.
        /// </summary>
        public void ErrorOrder(string message, Guid? orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
            }
            else
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}", ex);
            }
        }

        /// <summary>
        /// Kitchen-order version of the same error split.
        /// </summary>
        public void ErrorKOrder(string message, IKitchenOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}");
            }
            else
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}", ex);
            }
        }

        /// <summary>
        /// The id is tagged with "KO-" and the exception is passed on separately when present.
        /// </summary>
        public void ErrorKOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}");
            }
            else
            {
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}", ex);
            }
        }

        /// <summary>
        /// Combines message and tag: a null order returns the message unchanged, an empty message
        /// returns the tag alone, and otherwise the result is "message (tag)". For example, "Saved"
        /// with order Number 42 becomes "Saved (O #42-" plus the trimmed id and ")".
        /// </summary>
        private string BuildMessageWithOrder(string message, IOrder order = null)
        {
            if (order == null)
            {
                return message;
            }
            var orderMessage = BuildOrderMessage(order);
            if (string.IsNullOrEmpty(message))
            {
                return orderMessage;
            }
            if (string.IsNullOrEmpty(orderMessage))
            {
                return message;
            }
            return $"{message} ({orderMessage})";
        }

        /// <summary>
        /// A non-nullable id always adds a tag. A null or empty message gives the tag alone, and
        /// otherwise the result is "message (O-…)".
        /// </summary>
        private string BuildMessageWithOrderId(string message, Guid orderId)
        {
            var orderIdMessage = BuildOrderIdMessage(orderId);
            if (string.IsNullOrEmpty(message))
            {
                return orderIdMessage;
            }
            return $"{message} ({orderIdMessage})";
        }

        /// <summary>
        /// A missing id returns the message as is, even when it is null or empty. Otherwise this
        /// delegates to the Guid overload.
        /// </summary>
        private string BuildMessageWithOrderId(string message, Guid? orderId)
        {
            if (!orderId.HasValue)
            {
                return message;
            }
            return BuildMessageWithOrderId(message, orderId.Value);
        }

        /// <summary>
        /// Same rules as BuildMessageWithOrder, but uses the KO tag.
        /// </summary>
        private string BuildMessageWithKitchenOrder(string message, IKitchenOrder order = null)
        {
            if (order == null)
            {
                return message;
            }
            var orderMessage = BuildKitchenOrderMessage(order);
            if (string.IsNullOrEmpty(message))
            {
                return orderMessage;
            }
            if (string.IsNullOrEmpty(orderMessage))
            {
                return message;
            }
            return $"{message} ({orderMessage})";
        }

        /// <summary>
        /// Same as BuildMessageWithOrderId, but with the "KO-" prefix.
        /// </summary>
        private string BuildMessageWithKitchenOrderId(string message, Guid orderId)
        {
            var orderIdMessage = BuildKitchenOrderIdMessage(orderId);
            if (string.IsNullOrEmpty(message))
            {
                return orderIdMessage;
            }
            return $"{message} ({orderIdMessage})";
        }

        /// <summary>
        /// Number followed by the trimmed id, so order 42 gives "O #42-" plus the first four
        /// characters, "..", and the last four. A null order gives an empty string.
        /// </summary>
        private string BuildOrderMessage(IOrder order = null)
        {
            if (order == null)
            {
                return "";
            }
            return $"O #{order.Number}-{order.Id.ToTrimString()}";
        }

        private string BuildOrderIdMessage(Guid orderId)
        {
            return $"O-{orderId.ToTrimString()}";
        }

        /// <summary>
        /// Same format as BuildOrderMessage, with "KO #" in front.
        /// </summary>
        private string BuildKitchenOrderMessage(IKitchenOrder order = null)
        {
            if (order == null)
            {
                return "";
            }
            return $"KO #{order.Number}-{order.Id.ToTrimString()}";
        }

        private string BuildKitchenOrderIdMessage(Guid orderId)
        {
            return $"KO-{orderId.ToTrimString()}";
        }
    }
}
