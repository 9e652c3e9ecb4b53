using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Misadex.Web.Components.Messages;

public enum ToastKind
{
  Success,
  Notice,
  Attention,
  Warning
}

public sealed record Toast(ToastKind Kind, string Message, TimeSpan Timeout)
{
  // How long a toast shows once left alone; a warning stays longer.
  public static TimeSpan DefaultTimeout { get; } = TimeSpan.FromSeconds(6);
  public static TimeSpan WarningTimeout { get; } = TimeSpan.FromSeconds(10);
  public static TimeSpan DefaultTimeoutFor(ToastKind kind) => kind == ToastKind.Warning ? WarningTimeout : DefaultTimeout;
}

// Keeps the toasts shown until each times out or is dismissed, and raises Changed whenever the set changes.
public sealed class ToastService
{
  private readonly Lock gate = new();
  private readonly List<StandingToast> standing = new();
  private TimeProvider time;
  private int nextId;

  public ToastService(TimeProvider time) => this.time = time;

  public void Show(ToastKind kind, string message, TimeSpan? timeout = null) =>
    Show(new Toast(kind, message, timeout ?? Toast.DefaultTimeoutFor(kind)));

  public void Show(Toast toast)
  {
    Check(toast);
    // Ids count up from one under the lock, so each toast is numbered once in the order asked for.
    using (gate.EnterScope()) standing.Add(new StandingToast(++nextId, toast));
    // Changed is raised outside the lock, so a handler may call back into the service without
    // waiting on it.
    Changed?.Invoke();
  }

  internal static void Check(Toast toast)
  {
    ArgumentNullException.ThrowIfNull(toast);
    ArgumentException.ThrowIfNullOrWhiteSpace(toast.Message);
    if (!Enum.IsDefined(toast.Kind)) throw new ArgumentOutOfRangeException(
      nameof(toast), toast.Kind, "A toast is a success, a notice, an attention or a warning.");
    // Zero or a negative timeout is refused; Timeout.InfiniteTimeSpan, itself negative, means the
    // toast stays until dismissed.
    if (toast.Timeout <= TimeSpan.Zero && toast.Timeout != Timeout.InfiniteTimeSpan) throw new ArgumentOutOfRangeException(
      nameof(toast), toast.Timeout, "A toast stands for a time longer than none, or until it is dismissed.");
  }

  internal event Action? Changed;

  // The toasts in the order they were asked for.
  internal IReadOnlyList<StandingToast> Standing()
  {
    using (gate.EnterScope()) return [.. standing];
  }

  // Starts the timers of toasts that have reached the screen and are not held.
  internal void OnScreen(IEnumerable<StandingToast> shown)
  {
    using (gate.EnterScope())
      foreach (var toast in shown)
        if (!toast.Started && !toast.Held && standing.Contains(toast)) Start(toast);
  }

  internal void Hold(StandingToast toast)
  {
    using (gate.EnterScope())
    {
      toast.Holds++;
      // Disposing the timer stops the countdown; release starts it again from the full timeout.
      toast.Timer?.Dispose();
      toast.Timer = null;
    }
  }

  internal void Release(StandingToast toast)
  {
    using (gate.EnterScope())
    {
      // Hover and focus hold a toast apart; it goes on only once the last hold is released.
      toast.Holds = Math.Max(0, toast.Holds - 1);
      // A toast released after it was dismissed is not restarted.
      if (!toast.Held && standing.Contains(toast)) Start(toast);
    }
  }

  internal void Dismiss(StandingToast toast)
  {
    using (gate.EnterScope())
    {
      toast.Timer?.Dispose();
      toast.Timer = null;
      // A second dismissal, by a timer and a click together, finds nothing to remove and raises no
      // change.
      if (!standing.Remove(toast)) return;
    }
    Changed?.Invoke();
  }

  // A toast with an infinite timeout stays until it is dismissed.
  private void Start(StandingToast toast)
  {
    toast.Started = true;
    toast.Timer?.Dispose();
    toast.Timer = null;
    if (toast.Toast.Timeout == Timeout.InfiniteTimeSpan) return;
    // The timer fires once; a period of InfiniteTimeSpan keeps it from repeating.
    toast.Timer = time.CreateTimer(_ => Dismiss(toast), null, toast.Toast.Timeout, Timeout.InfiniteTimeSpan);
  }
}

// A toast showing right now; a held toast is not started until it is released.
internal sealed class StandingToast(int id, Toast toast)
{
  public int Id { get; } = id;
  public Toast Toast { get; } = toast;
  public bool Started { get; set; }
  public int Holds { get; set; }
  public bool Held => Holds > 0;
  public ITimer? Timer { get; set; }
}
