// Stand-in for ContinuousLinq.ReadOnlyContinuousCollection<T>: a read-only observable query result that follows its sources' changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ContinuousLinq
{
    public class ReadOnlyContinuousCollection<T> : ReadOnlyObservableCollection<T>
    {
        readonly Func<IEnumerable<T>> _query;
        readonly Func<IEnumerable<object>> _sources;
        readonly List<object> _watched = new List<object>();

        // query gives the result; sources gives the collections and items whose changes recompute it.
        internal ReadOnlyContinuousCollection(Func<IEnumerable<T>> query, Func<IEnumerable<object>> sources) : base(new ObservableCollection<T>())
        {
            _query = query;
            _sources = sources;
            Recompute();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Recompute();

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => Recompute();

        // Watches the sources anew (weakly, so a dropped result is not kept alive) and brings Items to the new result
        // with single inserts, moves and removes.
        void Recompute()
        {
            foreach (var o in _watched)
            {
                if (o is INotifyCollectionChanged c) CollectionChangedEventManager.RemoveHandler(c, OnCollectionChanged);
                if (o is INotifyPropertyChanged p) PropertyChangedEventManager.RemoveHandler(p, OnPropertyChanged, "");
            }
            _watched.Clear();
            foreach (var o in _sources().Where(o => o != null))
            {
                if (o is INotifyCollectionChanged c) CollectionChangedEventManager.AddHandler(c, OnCollectionChanged);
                if (o is INotifyPropertyChanged p) PropertyChangedEventManager.AddHandler(p, OnPropertyChanged, "");
                _watched.Add(o);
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
