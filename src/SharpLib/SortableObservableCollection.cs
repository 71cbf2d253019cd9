/*
 * Sorts the collection in place through Move calls, so observers receive move notifications
 * instead of a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SharpLib
{
    /// <summary>
    /// Наблюдаемая коллекция с сортировкой на месте по ключу
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            List<T> sorted = (direction == ListSortDirection.Ascending)
                ? this.OrderBy(keySelector).ToList()
                : this.OrderByDescending(keySelector).ToList();

            // Example, [3,1,2] ascending: i=0 moves index 1 to 0 giving [1,3,2], i=1 moves index 2
            // to 1 giving [1,2,3], i=2 needs no move.
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = IndexOf(sorted[i]);
                if (oldIndex != i)
                    Move(oldIndex, i);
            }
        }
    }
}
