// Stand-in for ContinuousLinq.ContinuousQueryExtension: the continuous query operators, whose results follow their sources.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ContinuousLinq
{
    public static class ContinuousQueryExtension
    {
        // Follows the source collection and each selected collection.
        public static ReadOnlyContinuousCollection<TResult> SelectMany<TSource, TResult>(this ObservableCollection<TSource> source, Func<TSource, IEnumerable<TResult>> manySelector)
        {
            return new ReadOnlyContinuousCollection<TResult>(() => Enumerable.SelectMany(source, manySelector),
                () => new object[] { source }.Concat(source.Select(manySelector)));
        }
    }
}
