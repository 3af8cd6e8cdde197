using System;
using System.Collections;
using System.Collections.Generic;

namespace IXBERO
{
    /// <summary>
    /// Reuses created items: Take hands out a returned item before creating a new one, and
    /// ReturnAll makes every taken item available again. Enumerating goes over every item created.
    /// </summary>
    public class Pool<T> : IEnumerable<T>
    {
        private readonly Func<T> _create;

        /// <summary>
        /// Every item created; the first _takenCount of them are taken.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        private int _takenCount;

        public Pool(Func<T> create)
        {
            _create = create;
        }

        /// <summary>
        /// The items not taken since the last ReturnAll.
        /// </summary>
        public IEnumerable<T> Available
        {
            get { return _items.GetRange(_takenCount, _items.Count - _takenCount); }
        }

        /// <summary>
        /// Items come back in the order they were created.
        /// </summary>
        public T Take()
        {
            if (_takenCount == _items.Count)
                _items.Add(_create());
            return _items[_takenCount++];
        }

        public void ReturnAll()
        {
            _takenCount = 0;
        }

        /// <summary>
        /// Calls onReturn for each taken item, then returns them all.
        /// </summary>
        public void ReturnAll(Action<T> onReturn)
        {
            for (int i = 0; i < _takenCount; i++)
            {
                onReturn(_items[i]);
            }
            _takenCount = 0;
        }

        /// <summary>
        /// The first taken item that matches, or the default value.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            for (int i = 0; i < _takenCount; i++)
            {
                if (match(_items[i]))
                    return _items[i];
            }
            return default(T);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
