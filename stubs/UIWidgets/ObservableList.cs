// Stand-in for UIWidgets' ObservableList<T>: a list that raises OnChange after each change (once per BeginUpdate/EndUpdate batch).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UIWidgets
{
    public class ObservableList<T> : IList<T>, IReadOnlyList<T>
    {
        readonly List<T> items;
        int updates;
        bool changed;

        public event Action OnChange;

        /// <summary>
        /// observeItems is ignored by both constructors, so the items themselves are never watched
        /// and only changes to the list raise OnChange. UIWidgets, with observeItems set, also
        /// raises it when an observable item changes.
        /// </summary>
        public ObservableList(bool observeItems = true) { items = new List<T>(); }
        public ObservableList(IEnumerable<T> source, bool observeItems = true) { items = new List<T>(source); }

        public int Count => items.Count;
        public bool IsReadOnly => false;
        public T this[int index] { get => items[index]; set { items[index] = value; Changed(); } }

        public void BeginUpdate() { updates++; }
        /// <summary>Ends a batch; OnChange is raised once if anything changed inside it.</summary>
        public void EndUpdate() { if (updates > 0 && --updates == 0 && changed) Changed(); }

        void Changed()
        {
            if (updates > 0) { changed = true; return; }
            changed = false;
            OnChange?.Invoke();
        }

        public void Add(T item) { items.Add(item); Changed(); }
        public void AddRange(IEnumerable<T> range) { items.AddRange(range); Changed(); }
        public void Insert(int index, T item) { items.Insert(index, item); Changed(); }
        public bool Remove(T item) { bool r = items.Remove(item); if (r) Changed(); return r; }
        public void RemoveAt(int index) { items.RemoveAt(index); Changed(); }
        public int RemoveAll(Predicate<T> match) { int n = items.RemoveAll(match); if (n > 0) Changed(); return n; }
        public void Clear() { items.Clear(); Changed(); }
        public void Sort() { items.Sort(); Changed(); }
        public void Sort(Comparison<T> comparison) { items.Sort(comparison); Changed(); }

        /// <summary>Puts the items in the given order without raising OnChange (used by a list view's sort).</summary>
        internal void Reorder(IEnumerable<T> order) { var a = new List<T>(order); items.Clear(); items.AddRange(a); }

        public T Find(Predicate<T> match) => items.Find(match);
        public int FindIndex(Predicate<T> match) => items.FindIndex(match);
        public int IndexOf(T item) => items.IndexOf(item);
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public static class ObservableListExtensions
    {
        public static ObservableList<T> ToObservableList<T>(this IEnumerable<T> source, bool observeItems = true) => new ObservableList<T>(source, observeItems);
    }
}
