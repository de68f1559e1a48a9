/*
 * Runs queued actions on the .NET ThreadPool with at most MaxWalks running at once, starting them
 * in queue order. Locking on the instance guards the queue and WalkCount, and each finished action
 * decrements the count and starts whatever is waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GARLEZO.Basic.Services.Third
{
    public class ThreadWorkPool
    {
        static public int MaxWalkDefault { get; private set; } = 10;

        public int MaxWalks { get; private set; }
        public int WalkCount { get; private set; }

        List<WalkModel> walkModels = new List<WalkModel>();
        class WalkModel
        {
            public ThreadWorkPoolAction WalkAction { get; set; }
            public object Param { get; set; }
        }

        public ThreadWorkPool()
        {
            this.MaxWalks = ThreadWorkPool.MaxWalkDefault;
        }

        public ThreadWorkPool(ushort max) : this()
        {
            this.SetMaxWalk(max);
        }

        /// <summary>
        /// Zero falls back to MaxWalkDefault (10), and a lower limit only affects items started
        /// afterwards.
        /// </summary>
        public void SetMaxWalk(ushort max)
        {
            if (max == 0)
            {
                this.MaxWalks = ThreadWorkPool.MaxWalkDefault;
                return;
            }
            this.MaxWalks = max;
        }

        public void QueueUserWorkItem(ThreadWorkPoolAction action, object param)
        {
            lock (this)
            {
                walkModels.Add(new WalkModel() { WalkAction = action, Param = param });
            }

            ToWalkNew();
        }

        void ToWalkNew()
        {
            lock (this)
            {
                // Dispatches until the limit is reached or the queue is empty, counting each item
                // as running before handing it to the ThreadPool.
                while (WalkCount < MaxWalks && walkModels.Count > 0)
                {
                    WalkCount++;
                    var wm = walkModels.First();
                    walkModels.RemoveAt(0);

                    ThreadPool.QueueUserWorkItem(RunWalk, wm);
                }
            }
        }

        private void RunWalk(object p)
        {
            var wm = p as WalkModel;
            // Exceptions from the action are caught so the count is still decremented and the next
            // item still starts.
            try
            {
                wm.WalkAction(wm.Param);
            }
            catch (Exception)
            {
            }
            lock (this)
            {
                WalkCount--;
            }
            ToWalkNew();
        }
    }
}
