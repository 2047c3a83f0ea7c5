using System;

namespace Zensalor.Core
{
    /// <summary>
    /// An observable KeyValue pair.
    /// To be used as part of dynamic lists in UI.
    /// </summary>
    [Serializable]
    public class ObservableKeyValuePair<TKey, TValue> : ObservableObject
    {
        /// <summary>
        /// Both setters go through SetField, so PropertyChanged fires only when the new key or
        /// value differs from the current one.
        /// </summary>
        private TKey _key;
        private TValue _value;

        public TKey Key
        {
            get => _key;
            set => SetField( ref _key, value );
        }

        public TValue Value
        {
            get => _value;
            set => SetField( ref _value, value );
        }
    }
}
