// Stand-in for Android's main looper: the UI thread's queue of posted work on a virtual clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StandIn
{
    internal sealed class Looper
    {
        private const int QuietSpellMs = 100;

        private sealed class Item
        {
            public long Due;
            public long Seq;
            public int Generation;
            public Action Work;
        }

        private readonly object m_lock = new object();
        private readonly List<Item> m_items = new List<Item>();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private long m_seq;
        private long m_lastActivityMs;
        private int m_work;
        private int m_generation;

        // held while UI work runs, and while a device callback thread calls into the app
        internal readonly object UiLock = new object();
        internal readonly int UiThreadId = Environment.CurrentManagedThreadId;

        // the virtual clock, in milliseconds
        internal long Now { get; private set; }

        internal bool OnUiThread => Environment.CurrentManagedThreadId == UiThreadId;

        internal void Post(Action work, long delayMs = 0)
        {
            lock (m_lock)
            {
                m_items.Add(new Item { Due = Now + Math.Max(0, delayMs), Seq = m_seq++, Generation = m_generation, Work = work });
                m_lastActivityMs = m_clock.ElapsedMilliseconds;
                Monitor.PulseAll(m_lock);
            }
        }

        // work in flight off the UI thread (a task, a service, a GATT exchange); the returned action ends it once
        internal Action BeginWork(int timeoutMs = 30000)
        {
            lock (m_lock)
            {
                m_work++;
            }
            int ended = 0;
            Action end = () =>
            {
                if (Interlocked.Exchange(ref ended, 1) == 0)
                {
                    lock (m_lock)
                    {
                        m_work--;
                        m_lastActivityMs = m_clock.ElapsedMilliseconds;
                        Monitor.PulseAll(m_lock);
                    }
                }
            };
            System.Threading.Tasks.Task.Delay(timeoutMs).ContinueWith(_ => end());
            return end;
        }

        // drops all queued work, as when the app's process dies
        internal void Reset()
        {
            lock (m_lock)
            {
                m_items.Clear();
                m_generation++;
            }
        }

        internal void Idle(Action<Exception> crashed)
        {
            Stopwatch limit = Stopwatch.StartNew();
            while (limit.Elapsed < TimeSpan.FromSeconds(120))
            {
                Item next = null;
                lock (m_lock)
                {
                    foreach (Item item in m_items)
                    {
                        if (item.Due <= Now && (next == null || item.Due < next.Due || (item.Due == next.Due && item.Seq < next.Seq)))
                        {
                            next = item;
                        }
                    }
                    if (next != null)
                    {
                        m_items.Remove(next);
                    }
                    else if (m_work > 0)
                    {
                        Monitor.Wait(m_lock, 20);
                        continue;
                    }
                    else
                    {
                        long quiet = m_clock.ElapsedMilliseconds - m_lastActivityMs;
                        if (quiet < QuietSpellMs)
                        {
                            Monitor.Wait(m_lock, (int)(QuietSpellMs - quiet));
                            continue;
                        }
                        if (m_items.Count == 0)
                        {
                            // Returns once nothing is queued or in flight, unlike Android's
                            // Looper.loop, which keeps blocking for the next message.
                            return;
                        }
                        long due = long.MaxValue;
                        foreach (Item item in m_items)
                        {
                            due = Math.Min(due, item.Due);
                        }
                        // Delayed work runs by jumping the virtual clock to the earliest due time
                        // after a quiet spell, not by waiting real time as Android's postDelayed
                        // does.
                        Now = due;
                        continue;
                    }
                }
                if (next.Generation != m_generation)
                {
                    continue;
                }
                try
                {
                    lock (UiLock)
                    {
                        next.Work();
                    }
                }
                catch (Exception ex)
                {
                    // An exception from an item goes to crashed and the loop carries on, whereas
                    // an uncaught exception on Android's main thread ends the process.
                    crashed(ex);
                }
            }
        }
    }
}
