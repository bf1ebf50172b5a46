namespace CYRINO.Contracts.Helpers;

public static class CollectionHelpers
{
    /// <summary>
    /// Reorders a list's elements to match the given order, moving as few
    /// elements as possible: only the elements outside the longest run that
    /// already sits in order are moved, so a single drag is a single move.
    /// Returns the number of elements moved.
    /// </summary>
    public static int ApplyOrder<T>(IList<T> list, IReadOnlyList<T> order)
    {
        // Each item is keyed by value, and the list's duplicates take the order's indexes for
        // that value in turn.
        if (list.Count != order.Count)
        {
            throw new ArgumentException("The order must hold the list's items.", nameof(order));
        }

        var positions = new Dictionary<T, Queue<int>>(order.Count);
        for (var i = 0; i < order.Count; i++)
        {
            if (!positions.TryGetValue(order[i], out var slots))
            {
                slots = new Queue<int>();
                positions[order[i]] = slots;
            }

            slots.Enqueue(i);
        }

        var ranks = new int[list.Count];
        for (var i = 0; i < list.Count; i++)
        {
            ranks[i] = positions.TryGetValue(list[i], out var position) && position.Count > 0
                ? position.Dequeue()
                : throw new ArgumentException("The order must hold the list's items.", nameof(order));
        }

        // Keep holds ranks, meaning target positions, of the elements that stay in place.
        var keep = GetLongestIncreasingRun(ranks);

        if (keep.Count == list.Count)
        {
            return 0;
        }

        // Removal runs from the end so that indexes still to be visited do not shift.
        for (var i = list.Count - 1; i >= 0; i--)
        {
            if (!keep.Contains(ranks[i]))
            {
                list.RemoveAt(i);
            }
        }

        // Insertion in ascending target order is correct because every earlier slot is already
        // final when index i is filled. For example, [B,C,A] with order [A,B,C] keeps B and C and
        // inserts A at 0, giving one move.
        for (var i = 0; i < order.Count; i++)
        {
            if (!keep.Contains(i))
            {
                list.Insert(i, order[i]);
            }
        }

        return order.Count - keep.Count;
    }

    /// <summary>
    /// The values of the longest strictly increasing subsequence (patience
    /// sorting), which stays put when the rest is moved into order.
    /// </summary>
    private static HashSet<int> GetLongestIncreasingRun(int[] values)
    {
        // tails[k] holds the index of the smallest value that ends an increasing run of length
        // k+1; previous links each index to its predecessor in that run.
        var tails = new List<int>();
        var previous = new int[values.Length];

        for (var i = 0; i < values.Length; i++)
        {
            int low = 0, high = tails.Count;

            while (low < high)
            {
                var mid = (low + high) / 2;

                // A strict comparison means equal values replace the tail instead of extending it,
                // so the run stays strictly increasing.
                if (values[tails[mid]] < values[i])
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }

            previous[i] = low > 0 ? tails[low - 1] : -1;

            if (low == tails.Count)
            {
                tails.Add(i);
            }
            else
            {
                tails[low] = i;
            }
        }

        var keep = new HashSet<int>();

        // Walks back from the end of the longest run. An empty input gives an empty set.
        for (var i = tails.Count > 0 ? tails[^1] : -1; i >= 0; i = previous[i])
        {
            keep.Add(values[i]);
        }

        return keep;
    }
}
