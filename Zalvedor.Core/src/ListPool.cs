/*
 * Pools reusable List<T> instances: the class is itself the policy handed to a
 * Microsoft.Extensions.ObjectPool pool, which creates lists with the current capacity and clears
 * them when they come back. Get rents a list wrapped in an Owner struct, and Owner's Dispose
 * returns it, so callers hold it in a using block and leave the list alone afterwards.
 */
using Microsoft.Extensions.ObjectPool;
using System.Collections;

namespace Zalvedor.Core;

public class ListPool<T> : IPooledObjectPolicy<List<T>>
{
    public static ListPool<T> Shared { get; } = new();

    private readonly ObjectPool<List<T>> _pool;

    /// <summary>
    /// Read only when the pool creates a new list, so SetInitialSize affects lists created later,
    /// not ones already pooled.
    /// </summary>
    private int _size;

    public ListPool() : this(8)
    {
    }

    public ListPool(int size)
    {
        _size = size;
        _pool = ObjectPool.Create(this);
    }

    public void SetInitialSize(int size)
    {
        _size = size;
    }

    public Owner Get()
    {
        return new Owner(_pool, _pool.Get());
    }

    List<T> IPooledObjectPolicy<List<T>>.Create()
    {
        return new List<T>(_size);
    }

    bool IPooledObjectPolicy<List<T>>.Return(List<T> obj)
    {
        // Clearing here means each rented list starts empty; returning true keeps it for reuse.
        obj.Clear();
        return true;
    }

    public struct Owner : IDisposable, IEnumerable<T>
    {
        private readonly ObjectPool<List<T>> _pool;
        private List<T>? _list;

        public readonly bool HasList => _list != null;

        public static implicit operator List<T>(Owner owner) => owner._list!;

        public readonly T[] ToArray() => _list!.ToArray();
        public readonly int Count => _list!.Count;


        internal Owner(ObjectPool<List<T>> pool, List<T> list)
        {
            _pool = pool;
            _list = list;
        }

        public readonly void Clear() => _list!.Clear();
        public readonly void Add(T item) => _list!.Add(item);
        public readonly T this[int index]
        {
            get => _list![index];
            set => _list![index] = value;
        }

        public readonly List<T> List => _list ?? throw new InvalidOperationException("No list here");

        /// <summary>
        /// Nulling _list makes a second Dispose on this copy a no-op; other copies of the struct
        /// still hold the same list.
        /// </summary>
        public void Dispose()
        {
            if (_list != null)
            {
                _pool?.Return(_list!);
                _list = null;
            }
        }

        public readonly List<T>.Enumerator GetEnumerator()
        {
            return _list!.GetEnumerator();
        }

        readonly IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _list!.GetEnumerator();
        }

        readonly IEnumerator IEnumerable.GetEnumerator()
        {
            return _list!.GetEnumerator();
        }
    }
}
