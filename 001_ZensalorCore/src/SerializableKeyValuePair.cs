using System;

namespace Zensalor.Core
{
    /// <summary>
    /// A Key-Value structure that can be serialized to xml.
    /// Useful for data that is inherently a kvp, such as
    /// history records, or basic dictionaries.
    ///
    /// The only reason this class is needed is because
    /// KeyValuePairs aren't propertly serialized from xml.
    /// </summary>
    /// <typeparam name="K">The Key type</typeparam>
    /// <typeparam name="V">The Value type</typeparam>
    [Serializable]
    public class SerializableKeyValuePair<K, V>
    {
        public SerializableKeyValuePair(K key, V value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Needed by serializers that construct the object first and then assign the properties.
        /// </summary>
        private SerializableKeyValuePair()
        {
            // default for xml serialization...
        }

        /// <summary>
        /// Key and Value keep public setters so deserialization can assign them after construction.
        /// </summary>
        public K Key { get; set; }

        public V Value { get; set; }
    }
}
