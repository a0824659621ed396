/*
 * Turns the platform's order change stream into one callback per close. OnNext keeps the last seen
 * status of every order in a map. When an update reports Closed and the map did not already hold
 * Closed, it puts the order id on a queue. A background task started in the constructor drains
 * that queue and raises OrderClosedHandle for each id, so handlers run off the notification
 * thread, one after another. Dispose runs once, cancelling the worker before unsubscribing and
 * releasing the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Plugins.Common.Logger;

namespace Resto.Front.Api.ZenvoRia
{
  public class OrderCloseWatcher : IObserver<EntityChangedEventArgs<IOrder>>, IDisposable
  {
    public event EventHandler<Guid> OrderClosedHandle;

    private static readonly PluginLogger _logger = new PluginLogger("OrderCloseWatcher");

    private readonly ConcurrentDictionary<Guid, OrderStatus> orders = new ConcurrentDictionary<Guid, OrderStatus>();
    private readonly BlockingCollection<Guid> queue = new BlockingCollection<Guid>();
    private readonly IDisposable orderChangedSubscription;
    private readonly Task handleProcess;
    private readonly CancellationTokenSource cts;

    /// <summary>
    /// 0 while live, 1 during Dispose and 2 after it; OnNext ignores events once this is non-zero.
    /// </summary>
    private int disposeState;

    public OrderCloseWatcher()
    {
      cts = new CancellationTokenSource();

      orderChangedSubscription = PluginContext.Notifications.OrderChanged.Subscribe(this);

      handleProcess = Task.Run(() => HandleProcessor(cts.Token));
    }

    private bool IsDisposed => Volatile.Read(ref disposeState) != 0;

    public void Dispose()
    {
      // Only the first caller moves the state from 0 to 1; later or concurrent calls return at
      // once.
      if (Interlocked.CompareExchange(ref disposeState, 1, 0) != 0)
        return;

      try
      {
        cts.Cancel();

        try
        {
          // Waits at most five seconds for the worker to stop; a timeout returns false and is not
          // treated as an error.
          handleProcess.Wait(TimeSpan.FromSeconds(5));
        }
        catch (AggregateException exc)
        {
          _logger.Error("Error on wait order close handling task", exc, "Dispose");
        }

        orderChangedSubscription.Dispose();

        queue.Dispose();

        cts.Dispose();
      }
      catch (Exception exc)
      {
        _logger.Error("Error on dispose", exc, "Dispose");
      }
      finally
      {
        Interlocked.Exchange(ref disposeState, 2);
      }
    }

    private void HandleProcessor(CancellationToken token)
    {
      try
      {
        // Cancelling the token makes this enumeration throw OperationCanceledException, which ends
        // the loop through the catch below.
        foreach (var orderId in queue.GetConsumingEnumerable(token))
        {
          try
          {
            _logger.InfoOrder("Order closed handling started", orderId, "HandleProcessor");

            OrderClosedHandle?.Invoke(this, orderId);
          }
          catch (Exception exc)
          {
            // A failing handler is logged, and the loop moves on to the next id.
            _logger.ErrorOrder("Error on handle order closed", orderId, exc, "HandleProcessor");
          }
        }
      }
      catch (OperationCanceledException)
      {
        _logger.Warn("Order close handling stopped", null, "HandleProcessor");
      }
      catch (Exception exc)
      {
        _logger.Error("Unhandled exception on order close handling", exc, "HandleProcessor");
      }
    }

    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
      _logger.Error("Error on order changed notification", error, "OnError");
    }

    public void OnNext(EntityChangedEventArgs<IOrder> value)
    {
      if (value.Entity == null) return;

      if (IsDisposed)
        return;

      try
      {
        if (value.EventType == EntityEventType.Removed)
        {
          // Removal drops the order from the map; it is logged only if the order was tracked.
          if (orders.TryRemove(value.Entity.Id, out _))
            _logger.InfoOrder("Order was removed", value.Entity, "OnNext");
          return;
        }

        if (value.EventType == EntityEventType.Added)
        {
          // Added events only record the status and never queue, even if the order arrives already
          // Closed.
          orders.AddOrUpdate(value.Entity.Id, value.Entity.Status, (id, status) => value.Entity.Status);
          _logger.InfoOrder($"Order was added ({value.Entity.Status})", value.Entity, "OnNext");
          return;
        }

        var isChangedStatus = orders.TryGetValue(value.Entity.Id, out var currentStatus) &&
                              currentStatus != value.Entity.Status;

        // Trace: New then Closed queues the id once. A second Closed update sees Closed in the map
        // and is skipped. Closed, then another status, then Closed queues it again. For an order
        // never seen before, currentStatus holds the enum's default value.
        if (value.Entity.Status == OrderStatus.Closed &&
            currentStatus != OrderStatus.Closed &&
            queue.TryAdd(value.Entity.Id))
        {
          _logger.InfoOrder("Order was closed, added to handling queue", value.Entity, "OnNext");
        }
        
        // Recorded after the check, so the next update is compared with this status.
        orders.AddOrUpdate(value.Entity.Id, value.Entity.Status, (id, status) => value.Entity.Status);

        if (isChangedStatus)
        {
          _logger.InfoOrder($"Order status changed ({value.Entity.Status})", value.Entity, "OnNext");
        }
      }
      catch (Exception exc)
      {
        _logger.ErrorOrder("Error on handling order changed event", value.Entity, exc, "OnNext");
      }
    }
  }
}
