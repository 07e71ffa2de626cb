/*
 * Keeps the newest items up to a fixed capacity. Add writes at a moving head, and ToList reads the
 * items back oldest first. It takes no locks, so concurrent use needs outside synchronization.
 */
namespace RENVETRO.RealTimeEngine.Internal;

/// <summary>
/// Bounded ring buffer; once full, the oldest items are overwritten.
/// </summary>
internal sealed class RingBuffer<T>
{
    private readonly T[] _buffer;
    /// <summary>
    /// The next slot to write. Once the buffer is full, this slot also holds the oldest item.
    /// </summary>
    private int _head;
    private int _count;

    public RingBuffer(int capacity)
    {
        if (capacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be > 0.");
        }

        _buffer = new T[capacity];
    }

    public int Capacity => _buffer.Length;

    public int Count => _count;

    public void Add(T item)
    {
        _buffer[_head] = item;
        // Wraps with modulo. For example, with capacity 3 the head goes 0, 1, 2, 0.
        _head = (_head + 1) % _buffer.Length;
        if (_count < _buffer.Length)
        {
            _count++;
        }
    }

    public List<T> ToList()
    {
        var result = new List<T>(_count);
        if (_count == 0)
        {
            return result;
        }

        // Until the buffer is full, items sit in slots 0 to count-1. Once it is full, the oldest
        // is at _head. For example, capacity 3 after adding A, B, C, D gives slots [D, B, C] with
        // head 1, which yields B, C, D.
        var start = _count < _buffer.Length ? 0 : _head;
        for (var i = 0; i < _count; i++)
        {
            result.Add(_buffer[(start + i) % _buffer.Length]);
        }

        return result;
    }

    public void Clear()
    {
        // Also clears the array, so old items stay referenced by nothing here.
        Array.Clear(_buffer, 0, _buffer.Length);
        _head = 0;
        _count = 0;
    }
}
