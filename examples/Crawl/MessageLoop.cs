using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Crawl
{
    /// <summary>
    /// Runs posted callbacks one at a time on the thread that calls RunUntil,
    /// as the WPF program's dispatcher runs the core's events on its UI thread.
    /// </summary>
    public class MessageLoop : SynchronizationContext
    {
        private BlockingCollection<KeyValuePair<SendOrPostCallback, object>> Queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            Queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public bool RunUntil(Func<bool> Done, TimeSpan Timeout)
        {
            DateTime End = DateTime.Now + Timeout;
            KeyValuePair<SendOrPostCallback, object> Item;
            while (!Done() && DateTime.Now < End)
            {
                if (Queue.TryTake(out Item, 100))
                    Item.Key(Item.Value);
            }
            return Done();
        }
    }
}
