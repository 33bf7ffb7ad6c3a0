using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WebAnalyzer {
    /// <summary>
    ///  صف پردازش نشانی ها
    /// </summary>
    public class UrlQueue : IEnumerable<string> {
        /// <summary>
        /// فهرست نشانی های صف
        /// </summary>
        private List<string> List = new List<string>();
        /// <summary>
        /// رخداد افزودن یک نشانی به صف
        /// </summary>
        public event EventHandler ItemAdded;
        private void OnItemAdded() {
            if (ItemAdded != null) ItemAdded(this, new EventArgs());
        }
        /// <summary>
        /// افزودن یک نشانی به انتهای صف
        /// </summary>
        /// <param name="item">نشانی مورد نظر</param>
        public void Enqueue(string item) {
            // Only absolute, well-formed URLs enter the queue, so later Uri construction from them
            // succeeds.
            if (!Uri.IsWellFormedUriString(item, UriKind.Absolute))
                throw new ArgumentException(item + " is not well formed URL");
            List.Add(item);
            OnItemAdded();
        }
        /// <summary>
        /// افزودن چند نشانی به انتهای صف
        /// </summary>
        /// <param name="items">فهرست نشانی های مورد نظر</param>
        public void EnqueueRange(string[] items) {
            // All items are checked before any are added, so one bad URL leaves the queue
            // unchanged. ItemAdded fires once per call, even for an empty array.
            foreach (var item in items)
                if (!Uri.IsWellFormedUriString(item, UriKind.Absolute))
                    throw new ArgumentException(item + " is not well formed URL");
            List.AddRange(items);
            OnItemAdded();
        }
        /// <summary>
        /// افزودن یک نشانی در آغاز صف
        /// </summary>
        /// <param name="item">نشانی مورد نظر</param>
        public void EnqueueBegin(string item) {
            if (!Uri.IsWellFormedUriString(item, UriKind.Absolute))
                throw new ArgumentException(item + " is not well formed URL");
            // Puts the URL at the front so the next Dequeue returns it.
            List.Insert(0, item);
            OnItemAdded();
        }
        /// <summary>
        /// حذف یک نشانی از صف
        /// </summary>
        /// <param name="item">نشانی مورد نظر</param>
        public void Remove(string item) {
            // Removes only the first match, since enqueueing does not reject duplicates. No event
            // is raised.
            List.Remove(item);
        }
        /// <summary>
        /// حذف یک نشانی با داشتن شمار ترتیبی آن نشانی در صف
        /// </summary>
        /// <param name="index">شمار ترتیبی نشانی مور نظر در صف</param>
        public void RemoveAt(int index) {
            List.RemoveAt(index);
        }
        /// <summary>
        /// شمار نشانی های موجود در صف
        /// </summary>
        public int Count {
            get {
                return List.Count;
            }
        }
        /// <summary>
        /// حذف نشانی نخست در صف
        /// </summary>
        /// <returns>نشانی نخست در صف</returns>
        public string Dequeue() {
            // An empty queue returns null rather than throwing. RemoveAt(0) shifts every remaining
            // item.
            if (List.Count > 0) {
                var result = List[0];
                List.RemoveAt(0);
                return result;
            } else
                return null;
        }
        /// <summary>
        /// حذف همه نشانی ها از صف
        /// </summary>
        public void Clear() {
            List.Clear();
        }
        /// <summary>
        /// بازگرداندن یک شمارنده برای شمارش نشانی های موجود در صف برای پردازش
        /// </summary>
        /// <returns>شمارنده نشانی های صف</returns>
        public IEnumerator<string> GetEnumerator() {
            // Enumeration runs over the live list. Changing the queue during a foreach throws
            // InvalidOperationException.
            return List.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return List.GetEnumerator();
        }
    }
}
