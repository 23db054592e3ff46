/*
 * Wraps a plain Dictionary and forwards every read to it, raising CollectionChanged after each
 * change that succeeds. The indexer setter and Add raise Add for a new key, the setter raises
 * Replace for an existing key, Remove raises Remove only when the key was present, and Clear
 * always raises Reset. Each event item is a KeyValuePair, so listeners get both key and value.
 * Listeners run synchronously, after the inner dictionary already holds the new state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ElmeTro.Utility
{
    /// <summary>
    /// A dictionary that raises CollectionChanged on every add, set, remove and clear.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged
    {
        private readonly Dictionary<TKey, TValue> m_dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public TValue this[TKey key]
        {
            get { return m_dictionary[key]; }
            set
            {
                TValue old;
                // The old value is fetched first so the Replace event can carry both the new and
                // the old pair; a missing key goes through Add, which raises Add instead.
                if (m_dictionary.TryGetValue(key, out old))
                {
                    m_dictionary[key] = value;
                    OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old)));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            // Keys and Values are the inner dictionary's own collections, so they reflect later
            // changes, and they reject changes made through them.
            get { return m_dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return m_dictionary.Values; }
        }

        public int Count
        {
            get { return m_dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            m_dictionary.Add(key, value);
            // The event comes only after the inner Add succeeds; a duplicate key throws
            // ArgumentException there, and no event is raised.
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            TValue old;
            // A missing key returns false and raises no event.
            if (!m_dictionary.TryGetValue(key, out old))
            {
                return false;
            }
            m_dictionary.Remove(key);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, old)));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Contains compares the value as well as the key, so a pair whose value differs
            // removes nothing; the && skips the removal in that case.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            m_dictionary.Clear();
            // Reset is raised even when the dictionary was already empty, and it carries no items.
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key)
        {
            return m_dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)m_dictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return m_dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)m_dictionary).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Enumeration runs over the inner dictionary, so changing it during a foreach throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return m_dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_dictionary.GetEnumerator();
        }

        private void OnChanged(NotifyCollectionChangedEventArgs args)
        {
            // With no listeners subscribed, changes raise nothing.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }
    }
}
