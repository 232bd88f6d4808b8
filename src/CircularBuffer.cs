/*
 * Fixed-capacity first-in, first-out queue over an array. When full, it overwrites the oldest
 * item. m_head indexes the oldest item and m_rear the next slot to write. Capacity must be above
 * zero, because Incr takes the index modulo the size.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CircularBuffer<T> : IEnumerable, IEnumerable<T> {
    private readonly int m_size;

    private int m_count;

    private int m_head;

    private int m_rear;

    private T[] m_values;

    public int Size {
        get {
            return m_size;
        }
    }

    public int Count {
        get {
            return m_count;
        }
    }

    public CircularBuffer(int max) {
        m_size = max;
        m_count = 0;
        m_head = 0;
        m_rear = 0;
        m_values = new T[m_size];
        for (int i = 0; i < m_size; i++) {
            m_values[i] = default(T);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    private static int Incr(int index, int size) {
        return (index + 1) % size;
    }

    /// <summary>
    /// For example, a size-3 buffer holding a, b, c writes d over a, moves head to slot 1, and then
    /// enumerates b, c, d.
    /// </summary>
    public void Enqueue(T obj) {
        m_values[m_rear] = obj;
        if (m_count == m_size) {
            m_head = Incr(m_head, m_size);
        }
        m_rear = Incr(m_rear, m_size);
        m_count = Math.Min(m_count + 1, m_size);
    }

    /// <summary>
    /// Expects Count above zero. The slot is reset to default so that the buffer stops referencing
    /// the removed item.
    /// </summary>
    public T Dequeue() {
        T result = m_values[m_head];
        m_values[m_head] = default(T);
        m_head = Incr(m_head, m_size);
        m_count--;
        return result;
    }

    public T Peek() {
        return m_values[m_head];
    }

    /// <summary>
    /// Yields items from oldest to newest by walking Count slots from the head.
    /// </summary>
    public IEnumerator<T> GetEnumerator() {
        int index = m_head;
        for (int i = 0; i < m_count; i++) {
            yield return m_values[index];
            index = Incr(index, m_size);
        }
    }
}
