/*
 * Wraps a private list as an observable IList that several threads can share. Each mutation
 * through the public methods runs on one dispatcher thread, called synchronously through Invoke
 * when it comes from another thread, and changes the list under a writer lock. Reads take a reader
 * lock and run on the calling thread. Change events are raised on the dispatcher thread, in most
 * methods after the lock is released. Enumeration works on a copy taken under the reader lock, and
 * Lock/Unlock let a caller hold the writer lock across several calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.Helpers
{
    public class SafeObservable<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list. Every access goes through sync except IsReadOnly, which reads a List
        /// property that never changes.
        /// </summary>
        private IList<T> collection = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Reader lock for queries, writer lock for changes. The writer lock is recursive for the
        /// thread that owns it. This lets DoAddSorted call DoInsert, and lets a caller holding Lock
        /// still read, and still write when on the dispatcher thread.
        /// </summary>
        private ReaderWriterLock sync = new ReaderWriterLock();

        /// <summary>
        /// Thread on which the marshalled mutations run and their events are raised.
        /// </summary>
        private Dispatcher dispatcher;

        /// <summary>
        /// Binds to the application's dispatcher when an Application exists. Otherwise it binds to
        /// the dispatcher of the constructing thread, so a collection created off the UI thread
        /// without an Application marshals its changes to that thread.
        /// </summary>
        public SafeObservable()
        {
            if (Application.Current == null)
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                return;
            }
            dispatcher = Application.Current.Dispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        public void Add(T item)
        {
            // Runs directly on the dispatcher thread. From any other thread, Invoke blocks until
            // the add has finished there. The other mutators follow the same pattern.
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoAdd(item);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoAdd(item);
                });
            }
        }

        public void AddRotate(T item,int max)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoAddRotate(item,max);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoAddRotate(item,max);
                });
            }
        }

        /// <summary>
        /// Appends, and when max is positive and the count now exceeds it, drops the oldest item.
        /// Example with max 3: [a,b,c] plus d gives [b,c,d], then a Remove of a at index 0 and an
        /// Add of d are raised in that order. A max of 0 or less never trims.
        /// </summary>
        private void DoAddRotate(T item,int max)
        {
            T last;
            last = default(T);
            bool removed = false;
            this.sync.AcquireWriterLock(Timeout.Infinite);
            collection.Add(item);
            if (collection.Count > max && max > 0)
            {
                removed = true;
                last = collection[0];
                collection.RemoveAt(0);
            }
            this.sync.ReleaseWriterLock();
            if (CollectionChanged != null && removed)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(changedItem: last, action: NotifyCollectionChangedAction.Remove, index: 0));

            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// Typed delegate so dispatcher.Invoke can pass the item and return the bool.
        /// </summary>
        private delegate bool AddDele(T item);

        public bool AddUnique(T item)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                return this.doAddUnique(item);
            }
            else
            {
                return (bool)dispatcher.Invoke(new AddDele(this.doAddUnique),item);
            }
        }

        /// <summary>
        /// The check and the add share one writer lock, so no other thread can insert the same item
        /// between them. Only CollectionChanged is raised, not a Count change.
        /// </summary>
        private bool doAddUnique(T item)
        {
            bool result = false;
            this.sync.AcquireWriterLock(Timeout.Infinite);
            if (!this.collection.Contains(item))
            {
                this.collection.Add(item);
                result = true;
            }
            this.sync.ReleaseWriterLock();
            if (result && CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            return result;
        }

        /// <summary>
        /// Holds the writer lock until Unlock. Both calls must run on the same thread, because
        /// ReaderWriterLock ties ownership to the thread. Meanwhile other threads block on every
        /// member that locks.
        /// </summary>
        public void Lock()
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);
        }

        public void Unlock()
        {
            this.sync.ReleaseWriterLock();
        }

        /// <summary>
        /// Snapshot copy; later changes to the collection do not affect it.
        /// </summary>
        public List<T> ToList()
        {
            this.sync.AcquireReaderLock(Timeout.Infinite);
            var result = this.collection.ToList();
            this.sync.ReleaseReaderLock();
            return result;
        }

        /// <summary>
        /// The lock is released before events are raised, so other threads are not blocked while
        /// handlers run.
        /// </summary>
        private void DoAdd(T item)
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);
            this.collection.Add(item);

            this.sync.ReleaseWriterLock();
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            
            OnPropertyChanged("Count");
        }

        public void Clear()
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoClear();
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoClear();
                });
            }

        }

        private void DoClear()
        {

            this.sync.AcquireWriterLock(Timeout.Infinite);
            collection.Clear();

            this.sync.ReleaseWriterLock();
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged("Count");

        }

        /// <summary>
        /// Queries like this run on the calling thread under the reader lock and are not
        /// marshalled.
        /// </summary>
        public bool Contains(T item)
        {
            this.sync.AcquireReaderLock(Timeout.Infinite);
            var result = this.collection.Contains(item);
            this.sync.ReleaseReaderLock();
            return result;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.sync.AcquireReaderLock(Timeout.Infinite);
            collection.CopyTo(array, arrayIndex);
            this.sync.ReleaseReaderLock();
        }

        public int Count
        {
            get
            {

                this.sync.AcquireReaderLock(Timeout.Infinite);
                var result = collection.Count;
                this.sync.ReleaseReaderLock();
                return result;
            }
        }

        /// <summary>
        /// Not locked, because the backing List never changes this value, so it is always false.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {

                return this.collection.IsReadOnly;
            }
        }

        /// <summary>
        /// Invoke with a Func delegate returns the bool from the dispatcher thread.
        /// </summary>
        public bool Remove(T item)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                return DoRemove(item);
            }
            else
            {
                return (bool)dispatcher.Invoke(new System.Func<T, bool>(DoRemove), item);
            }
        }

        /// <summary>
        /// Removes the first equal occurrence of each element that is a T and skips the others.
        /// Raises one Reset even when nothing matched, raises no Count change, and returns true in
        /// every case. Off the dispatcher thread it invokes itself there.
        /// </summary>
        public bool Remove(IList items)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                this.sync.AcquireWriterLock(Timeout.Infinite);
                foreach (var item in items)
                {
                    if (item is T && this.collection.Contains((T)item))
                    {
                        this.collection.Remove((T)item);
                    }
                }
                this.sync.ReleaseWriterLock();
                if (CollectionChanged != null)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                return true;
            }
            else
            {
                return (bool)dispatcher.Invoke(new System.Func<IList, bool>(Remove), items);
            }
        }

        /// <summary>
        /// IndexOf is read before removing so the Remove event can report the position. A missing
        /// item releases the lock and returns false without events.
        /// </summary>
        private bool DoRemove(T item)
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);
            int index = collection.IndexOf(item);
            if (index == -1)
            {
                this.sync.ReleaseWriterLock();
                return false;
            }
            var result = this.collection.Remove(item);
            this.sync.ReleaseWriterLock();
            if (result && CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(changedItem: item, action: NotifyCollectionChangedAction.Remove, index: index));
            OnPropertyChanged("Count");
            return result;
        }

        /// <summary>
        /// Enumerates a snapshot, so other threads may change the collection during a foreach
        /// without affecting it or breaking it.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.ToList().GetEnumerator();
        }

        public int IndexOf(T item)
        {
            this.sync.AcquireReaderLock(Timeout.Infinite);
            var result = this.collection.IndexOf(item);
            this.sync.ReleaseReaderLock();
            return result;
        }

        public void Insert(int index, T item)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoInsert(index, item);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoInsert(index, item);
                });
            }
        }

        /// <summary>
        /// DoAddSorted also calls this while it already holds the writer lock. The recursive
        /// acquire succeeds, and the event is then raised before the outer lock is released.
        /// </summary>
        private void DoInsert(int index, T item)
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);
            collection.Insert(index, item);
            this.sync.ReleaseWriterLock();
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(changedItem: item, index: index, action: NotifyCollectionChangedAction.Add));
            OnPropertyChanged("Count");
        }

        public void RemoveAt(int index)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoRemoveAt(index);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoRemoveAt(index);
                });
            }
        }

        /// <summary>
        /// An index at or past the end is ignored, with no event.
        /// </summary>
        private void DoRemoveAt(int index)
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);
            if (collection.Count == 0 || collection.Count <= index)
            {
                this.sync.ReleaseWriterLock();
                return;
            }
            var item = collection[index];
            collection.RemoveAt(index);
            this.sync.ReleaseWriterLock();
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(changedItem: item, index: index, action: NotifyCollectionChangedAction.Remove));
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// The getter runs on any thread. The setter is not marshalled to the dispatcher, raises no
        /// event, and ignores an index at or past the end.
        /// </summary>
        public T this[int index]
        {
            get
            {
                this.sync.AcquireReaderLock(Timeout.Infinite);
                var result = this.collection[index];
                this.sync.ReleaseReaderLock();
                return result;
            }
            set
            {
                this.sync.AcquireWriterLock(Timeout.Infinite);
                if (collection.Count == 0 || collection.Count <= index)
                {
                    this.sync.ReleaseWriterLock();
                    return;
                }
                this.collection[index] = value;
                this.sync.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Items before startIndex are neither compared nor displaced, so the new item lands at
        /// startIndex or later.
        /// </summary>
        public void AddSorted(int startIndex, T item,IComparer<T> comparer)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoAddSorted(startIndex,item,comparer);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoAddSorted(startIndex,item,comparer);
                });
            }
        }

        /// <summary>
        /// The caller must hold the writer lock. Returns the first position from startIndex whose
        /// element compares greater than item, or Count when none does, so equal items keep
        /// insertion order. Example: for [1,3,3,5] and item 3, the scan skips 1 and both 3s and
        /// returns 3, the position before 5.
        /// </summary>
        private int FindInsertIndex(int startIndex,T item, IComparer<T> comparer)
        {
            int insertIndex = this.collection.Count;
            for (int i = startIndex; i < this.collection.Count; i++)
            {
                if (comparer.Compare(this.collection[i], item) > 0)
                {
                    insertIndex = i;
                    break;
                }
            }
            return insertIndex;
        }

        /// <summary>
        /// One writer lock spans both the search and the insert, so no other thread can shift
        /// positions between them.
        /// </summary>
        private void DoAddSorted(int startIndex,T item, IComparer<T> comparer)
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);
            int insertIndex = FindInsertIndex(startIndex, item, comparer);
            DoInsert(insertIndex, item);
            this.sync.ReleaseWriterLock();
        }

        public void UpdateSorted(int startIndex, T item, IComparer<T> comparer)
        {
            if (Thread.CurrentThread == dispatcher.Thread)
            {
                DoUpdateSorted(startIndex, item, comparer);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    DoUpdateSorted(startIndex, item, comparer);
                });
            }
        }

        /// <summary>
        /// Repositions an item already in the list after its sort key changed. It moves only if it
        /// now sorts before its predecessor (checked only past startIndex) or after its successor.
        /// Example: in [1,4,6] where 4 becomes 7, 6 &lt; 7 triggers a move, removal leaves [1,6],
        /// the search returns 2, and a Move from 1 to 2 is raised.
        /// </summary>
        private void DoUpdateSorted(int startIndex, T item, IComparer<T> comparer)
        {
            this.sync.AcquireWriterLock(Timeout.Infinite);

            bool needupdate = false;

            int index = collection.IndexOf(item);
            if (index > startIndex)
            {
                if (comparer.Compare(collection[index - 1], item) > 0)
                {
                    needupdate = true;
                }
            }
            if (!needupdate && index < collection.Count - 1)
            {
                if (comparer.Compare(collection[index + 1], item) < 0)
                {
                    needupdate = true;
                }
            }
            if (needupdate)
            {
                collection.Remove(item);
                int insertIndex = FindInsertIndex(startIndex, item, comparer);
                collection.Insert(insertIndex, item);
                // Unlike the other mutators, this one raises its event while the writer lock is
                // still held.
                if (CollectionChanged != null)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(changedItem: item,index: insertIndex,oldIndex: index ,action:NotifyCollectionChangedAction.Move));
            }
            this.sync.ReleaseWriterLock();
        }
    }
}
