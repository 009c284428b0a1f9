/*
 * Hands out ulong ids, reusing the lowest released id before minting a new one, and takes ids back
 * for reuse. The counter and the sorted free list are both guarded by a lock on the instance, so
 * concurrent calls see one consistent state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Engine
{
    public class IdCache
    {
        protected ulong NextHighId
        {
            get { lock (this) { return _NextHighId; } } set { lock (this) { _NextHighId = value; } }
        }
        ulong _NextHighId;

        protected SortedList<ulong, Object> AvailableIds { get { lock (this) { return _AvailableIds; } } }
        SortedList<ulong, Object> _AvailableIds = new SortedList<ulong, object>();

        /// <summary>Gets the next available Id.</summary>
        public ulong GetNextId()
        {
            lock (this)
            {
                ulong result;

                if (AvailableIds.Count == 0)
                {
                    result = NextHighId;
                    NextHighId++;
                }
                else
                {
                    // SortedList keeps its keys in ascending order, so First() is the smallest
                    // free id; with free ids {3, 7}, the call returns 3.
                    result = AvailableIds.First().Key;
                    AvailableIds.Remove(result);
                }

                return result;
            }
        }

        public void UnuseId(ulong id)
        {
            lock (this)
            {
                // Releasing the newest id lowers the counter instead of listing the id as free.
                // With NextHighId at 5, releasing 4 sets it to 4, so the next fresh id is 4 again.
                if (id == (NextHighId - 1) && !AvailableIds.ContainsKey(id))
                {
                    NextHighId = id;
                }
                else if (id < NextHighId && !AvailableIds.ContainsKey(id))
                {
                    // A duplicate release, or one of an id that is not out, is ignored, so the
                    // same id is never handed out twice.
                    AvailableIds.Add(id, null);
                }
            }
        }
    }
}
