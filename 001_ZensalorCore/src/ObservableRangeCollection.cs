using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System;

namespace Zensalor.Core
{
    /// <summary>
    /// An Observable<see cref="ObservableCollection{T}"/> that allows adding and inserting a range of elements rather
    /// than just adding one at a time. It sends just one event notification when a range adding is complete.
    /// This is a significant performance enhancement if used to replace the standard ObservableCollection,
    /// and is very useful when working with large collections.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification;

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base( collection )
        {
        }

        public ObservableRangeCollection()
        {
        }

        /// <summary>
        /// While a range operation runs, per-item notifications are swallowed here, so listeners
        /// see a single Reset afterwards instead of one event per item.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if( !_suppressNotification )
            {
                base.OnCollectionChanged( e );
            }
        }

        /// <summary>
        /// Adds the given collection to the end of this collection. 
        /// The notification that this event has occurred is sent once for the entire collection
        /// rather than once for each step in the process. In addition 
        /// it is much more efficient (which was part of the whole reason for writing the method).
        /// </summary>
        /// <param name="list"></param>
        public void AddRange(IEnumerable<T> list)
        {
            if( list == null )
                throw new ArgumentNullException( "list" );

            _suppressNotification = true;

            // Add would raise an event for every element; the flag set above keeps these silent.
            foreach( T item in list )
            {
                Add( item );
            }

            _suppressNotification = false;
            // Reset tells bound views to re-read the whole list, because the individual Add events
            // were never sent. It is raised even when the list was empty.
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }

        /// <summary>
        /// Inserts the items in the given collection to this collection starting at index.
        /// The notification that this event has occurred is sent once for the entire collection
        /// rather than once for each step in the process. In addition 
        /// it is much more efficient (which was part of the whole reason for writing the method).
        /// </summary>
        /// <param name="index">Index to where to start insert the given list.</param>
        /// <param name="list">The list to insert into this collection.</param>
        public void InsertRange(int index, IEnumerable<T> list)
        {
            if( list == null )
                throw new ArgumentNullException( "list" );

            _suppressNotification = true;

            // Each item is inserted at the same index, so going in reverse keeps the original
            // order. For example, inserting [a,b] at 1 into [x,y] gives [x,b,y], then [x,a,b,y].
            foreach( T item in list.Reverse() )
            {
                Insert( index, item );
            }

            _suppressNotification = false;
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }
    }
}
