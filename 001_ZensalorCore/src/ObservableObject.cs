/*
 * Base class that raises PropertyChanged for derived properties. SetField stores a value and
 * raises the event only when the default equality comparer sees a change, and the caller's
 * property name is filled in by the compiler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zensalor.Core
{
    [Serializable]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Applies NonSerialized to the event's backing field, so subscribers are left out of
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;



        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if( EqualityComparer<T>.Default.Equals( field, value ) )
                return;

            field = value;
            OnPropertyChanged( propertyName );
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        protected void UnbindPropertyChangedListeners()
        {
            // Drops every subscriber at once.
            PropertyChanged = null;
        }
    }
}
