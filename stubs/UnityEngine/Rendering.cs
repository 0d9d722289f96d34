// Stand-in for the engine's observable values and lists (UnityEngine.Rendering).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Tells onValueChanged at every set, repeats included.
    /// </summary>
    public class Observable<T>
    {
        private T _value;

        public Observable(T value)
        {
            _value = value;
        }

        public event Action<T> onValueChanged;

        public T value
        {
            get => _value;
            set
            {
                _value = value;
                onValueChanged?.Invoke(value);
            }
        }
    }

    public sealed class ListChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Only the item is carried, while Unity's ListChangedEventArgs also has the index.
        /// </summary>
        public readonly T item;

        public ListChangedEventArgs(T item)
        {
            this.item = item;
        }
    }

    public delegate void ListChangedEventHandler<T>(ObservableList<T> sender, ListChangedEventArgs<T> e);

    public class ObservableList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public event ListChangedEventHandler<T> ItemAdded;
        public event ListChangedEventHandler<T> ItemRemoved;

        public void Add(T item)
        {
            _items.Add(item);
            ItemAdded?.Invoke(this, new ListChangedEventArgs<T>(item));
        }

        public bool Remove(T item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }
            ItemRemoved?.Invoke(this, new ListChangedEventArgs<T>(item));
            return true;
        }

        public bool Contains(T item) => _items.Contains(item);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
