/*
 * Keeps the most recent values in a ring of size + 1 slots. add writes at the tail and, once the
 * ring is full, drops the oldest value; get copies the live values out oldest first.
 */
using UnityEngine;

namespace dsa
{
    /// <summary>
    /// 固定大小的循环数组, 放满之后新元素覆盖最早的元素
    /// </summary>
    public class CycleArray<T>
    {
        int _front;
        int _tail;
        int _size;
        T[] _data;
        T _defaultValue;
        public CycleArray(int size, T defaultValue)
        {
            // One spare slot lets front == tail mean empty. For example, size 2 gives 3 slots, and
            // after adding a, b, c the front has moved past a, so get returns b, c.
            _size = size + 1;
            _front = _tail = 0;
            _data = new T[_size];
            _defaultValue = defaultValue;
            for (int i = 0; i < _size; i++)
            {
                _data[i] = _defaultValue;
            }
        }
        public void add(T e)
        {
            _data[_tail] = e;
            _tail = (_tail + 1) % _size;
            // When the tail catches up with the front, the oldest slot is reset to the default
            // value and front steps forward, so at most size values remain.
            if (_front == _tail)
            {
                _data[_tail] = _defaultValue;
                _front = (_front + 1) % _size;
            }
        }

        public void clear()
        {
            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = _defaultValue;
            }
            _front = _tail = 0;
        }

        public T[] get()
        {
            int count = (_size + _tail - _front) % _size;
            T[] list = new T[count];
            for (int i = 0; i < count; i++)
            {
                list[i] = _data[(_front+i)%_size];
            }
            return list;
        }
    }
}
