// Stand-in for Android's main thread: one UI thread with a message loop (Looper/Handler), and the
// SynchronizationContext Android installs on it, so awaits in UI code come back to that thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.StandIn
{
    public static class UiLoop
    {
        class Message { public long Due; public long Seq; public Action Action; }

        static readonly object gate = new object();
        static readonly List<Message> queue = new List<Message>();
        static long seq;
        static volatile bool quit;

        public static Thread Thread { get; private set; }
        public static bool IsUiThread => Thread.CurrentThread == Thread;
        public static SynchronizationContext Context { get; } = new LoopContext();
        /// <summary>Called with what a posted action threw; the host decides what to do.</summary>
        public static Action<Exception> OnError = e => Console.WriteLine("Unhandled exception on the UI thread: " + e);

        static long Now => Environment.TickCount64;

        public static void Post(Action action, long delayMillis)
        {
            lock (gate)
            {
                queue.Add(new Message { Due = Now + Math.Max(0, delayMillis), Seq = seq++, Action = action });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the UI thread now, or posts it when called from another thread.</summary>
        public static void Run(Action action)
        {
            if (IsUiThread) action(); else Post(action, 0);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Invoke(Action action)
        {
            if (IsUiThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } }, 0);
                done.Wait();
            }
            if (error != null) throw new AggregateException(error);
        }

        /// <summary>Starts the UI thread; the action is its first message. A loop that was quit ends
        /// first, and what it left in the queue is dropped.</summary>
        public static void Start(Action first)
        {
            Thread?.Join();
            lock (gate) { quit = false; queue.Clear(); }
            Post(first, 0);
            Thread = new Thread(Loop) { Name = "main", IsBackground = true };
            Thread.Start();
        }

        public static void Quit()
        {
            lock (gate) { quit = true; Monitor.PulseAll(gate); }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            while (true)
            {
                Message next = null;
                lock (gate)
                {
                    while (next == null && !quit)
                    {
                        foreach (var m in queue)
                            if (next == null || m.Due < next.Due || (m.Due == next.Due && m.Seq < next.Seq)) next = m;
                        long wait = next == null ? Timeout.Infinite : next.Due - Now;
                        if (wait > 0 || next == null)
                        {
                            next = null;
                            Monitor.Wait(gate, (int)Math.Min(wait, int.MaxValue));
                        }
                        else queue.Remove(next);
                    }
                    if (quit) return;
                }
                Guarded(next.Action);
                // Then the frame: the screen is laid out again where a view asked for it.
                if (Device.LayoutRequested) Guarded(Device.LayoutScreen);
            }
        }

        static void Guarded(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (!Android.Runtime.AndroidEnvironment.Raise(e)) OnError(e);
            }
        }

        /// <summary>Waits until no message is due within the given time (the UI has settled).</summary>
        public static void Idle(int withinMillis = 50)
        {
            while (true)
            {
                if (!Busy(withinMillis))
                {
                    // The message running now may post more: idle only if none is due after it.
                    Invoke(() => { });
                    if (!Busy(withinMillis)) return;
                }
                Thread.Sleep(10);
            }
        }

        static bool Busy(int withinMillis)
        {
            lock (gate)
            {
                foreach (var m in queue) if (m.Due <= Now + withinMillis) return true;
                return false;
            }
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state), 0);
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
