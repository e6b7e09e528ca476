/*
 * Extends the base queue's DequeueAll so that, for each type in LatestOnlyTypes, only the newest
 * dequeued item of that exact runtime type survives. Items of other types pass through in their
 * original order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GARSALIA.Core
{
    public class GarsaliaQueueEx : GarsaliaQueue
    {
        public List<Type> LatestOnlyTypes;

        public GarsaliaQueueEx (string name) : base (name)
        {
        }

        public override List<object> DequeueAll()
        {
            var items = base.DequeueAll ();
            if (items == null)
                return null;

            // There is nothing to thin out when fewer than two items came back or no types are
            // listed.
            if (items.Count < 2 || (LatestOnlyTypes?.Count ?? 0) < 1)
                return items;

            int countRemoved = 0;

			// iterate backwards so that we see last element first
			for (int index = items.Count - 1; index >= 0; index--)
			{
				var elm = items[index];
				if (LatestOnlyTypes?.Contains (elm.GetType()) != true)
					continue;

				for (int compareIndex = index - 1; compareIndex >= 0; compareIndex--)
				{
					if (items [compareIndex].GetType () != elm.GetType ())
						continue;

					// Removing below index shifts the current element down one slot, so index is
					// decremented to keep pointing at it. Example: [A1, B, A2] with A listed
					// becomes [B, A2].
					items.RemoveAt (compareIndex);
					index--;
					countRemoved++; 
				}
			}

            return items;
        }
    }
}
