// Stand-in for ContinuousLinq.ReadOnlyContinuousCollection<T>: a read-only observable query result that follows its sources' changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ContinuousLinq
{
    public class ReadOnlyContinuousCollection<T> : ReadOnlyObservableCollection<T>
    {
        readonly Func<IEnumerable<T>> _query;
        readonly Func<IEnumerable<object>> _sources;
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();

        // query gives the result; sources gives the collections whose changes recompute it.
        internal ReadOnlyContinuousCollection(Func<IEnumerable<T>> query, Func<IEnumerable<object>> sources) : base(new ObservableCollection<T>())
        {
            _query = query;
            _sources = sources;
            Recompute();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Recompute();

        // Watches the sources anew (weakly, so a dropped result is not kept alive) and brings Items to the new result
        // with single inserts, moves and removes.
        void Recompute()
        {
            foreach (var c in _watched) CollectionChangedEventManager.RemoveHandler(c, OnCollectionChanged);
            _watched.Clear();
            foreach (var c in _sources().OfType<INotifyCollectionChanged>())
            {
                CollectionChangedEventManager.AddHandler(c, OnCollectionChanged);
                _watched.Add(c);
            }
            var items = (ObservableCollection<T>)Items;
            var result = _query().ToList();
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < result.Count; i++)
            {
                if (i < items.Count && comparer.Equals(items[i], result[i])) continue;
                int at = -1;
                for (int j = i + 1; j < items.Count && at < 0; j++) if (comparer.Equals(items[j], result[i])) at = j;
                if (at >= 0) items.Move(at, i);
                else items.Insert(i, result[i]);
            }
            while (items.Count > result.Count) items.RemoveAt(items.Count - 1);
        }
    }
}
