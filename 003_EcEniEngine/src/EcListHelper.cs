using System.Collections;

namespace EcEniEngine
{
    /// <summary>
    /// Moving an item within a list by a number of places (negative: towards the front).
    /// </summary>
    public static class EcListHelper
    {
        /// <summary>An item of a list shown to the user.</summary>
        public interface IItem
        {
        }

        /// <summary>A read-only view of such a list.</summary>
        public interface IItemList
        {
            IItem Get(int idx);
            int Size();
        }

        public static bool CanMoveItem(IList items, object item, int step)
        {
            var idx = items.IndexOf(item);
            return idx >= 0 && idx + step >= 0 && idx + step < items.Count;
        }

        public static bool MoveItem(IList items, object item, int step)
        {
            if (!CanMoveItem(items, item, step)) return false;
            var idx = items.IndexOf(item);
            items.RemoveAt(idx);
            items.Insert(idx + step, item);
            return true;
        }
    }
}
