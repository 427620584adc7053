/*
 * Rents an array from an ArrayPool and records the requested length, because the pool may hand
 * back a longer array. RentSafe creates it, Span exposes only the requested length, and Return or
 * Dispose hand the array back, clearing it if asked.
 */
using System.Buffers;

namespace Zalvedor.Core.Memory;

public ref struct PooledArray<T>
{
    private bool _clear;
    private ArrayPool<T> _owner;

    public ArrayPool<T> Owner { readonly get => _owner; private set => _owner = value; }
    private T[] _buff;
    private int _len;

    /// <summary>
    /// The whole rented array, which may be longer than Length.
    /// </summary>
    public T[] GetBuffer()
    {
        return _buff;
    }

    public int Length => _len;

    public Span<T> AsSpan(int start)
    {
        return Span.Slice(start);
    }

    public Span<T> AsSpan(int start, int length)
    {
        return Span.Slice(start, length);
    }

    public Span<T> Span => GetBuffer().AsSpan(0, _len);

    internal PooledArray(ArrayPool<T> owner, T[] buffer, int reqLen, bool clear = false)
    {
        Owner = owner;
        _buff = buffer;
        _len = reqLen;
        _clear = clear;
    }

    public static implicit operator Span<T>(PooledArray<T> pooledArray)
    {
        return pooledArray.Span;
    }

    public static implicit operator ReadOnlySpan<T>(PooledArray<T> pooledArray)
    {
        return pooledArray.Span;
    }

    public void Return()
    {
        // Owner is nulled after returning, so a repeated Return or Dispose, or a default instance,
        // does nothing.
        if (Owner != null)
        {
            Owner.Return(_buff, _clear);
            Owner = null!;
            _buff = null!;
        }
    }

    /// <summary>
    /// Dispose just returns the buffer to the pool. It clears the buffer only if <c>clearAfterwards</c> was set when renting it.
    /// </summary>
    public void Dispose()
    {
        Return();
    }
}

public static class ArrayPoolExtensions
{
    public static PooledArray<T> RentSafe<T>(this ArrayPool<T> pool, int size, bool clearAfterwards = false)
    {
        return new(pool, pool.Rent(size), size, clearAfterwards);
    }
}
