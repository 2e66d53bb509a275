/*
 * A fixed-capacity FIFO queue on a ring buffer. enqueue writes at the tail index and dequeue reads
 * at the front index, both wrapping modulo the array length. It throws instead of growing when
 * full, and throws when read while empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace dsa
{
    public class Queue<T>
    {
        const int default_capacity = 100; // 默认的申请的内存大小
        int _capacity;
        T[] _queue;
        int i_front; // 头指针
        int i_tail;  // 尾指针
        public Queue(int capacity= default_capacity)
        {
            // One slot more than requested stays unused, so front == tail means empty and a full
            // queue holds exactly capacity items.
            _capacity = capacity + 1;
            // 分配内存
            _queue = new T[_capacity];
            i_front = 0;
            i_tail = 0;
        }

        public int size()
        {
            // Adding _capacity keeps the difference non-negative after wrap-around. For example,
            // capacity 3 gives 4 slots, and front 3 with tail 1 gives (4 - 3 + 1) % 4 = 2 items.
            return (_capacity - i_front + i_tail) % _capacity;
        }

        public bool empty()
        {
            return i_front == i_tail;
        }

        public void enqueue(T obj)
        {
            // The queue is full when it holds capacity items, which leaves only the spare slot
            // free.
            if ((_capacity - 1) == size())
            {
                throw new System.StackOverflowException("error from dsa.Queue.enqueue(), overflow...");
            }
            _queue[i_tail] = obj;
            i_tail = (i_tail + 1) % _capacity;
        }

        public T dequeue()
        {
            if (empty())
            {
                throw new System.IndexOutOfRangeException("error from dsa.Queue.dequeue(), is empty...");
            }
            T res = _queue[i_front];
            i_front = (i_front + 1) % _capacity;
            return res;
        }

        public T at(int i)
        {
            if (i >= size())
            {
                throw new System.IndexOutOfRangeException(string.Format("error from dsa.Queue.at({0}), out border...", i));
            }
            return _queue[(i_front + i) % _capacity];
        }

        public T front()
        {
            if (empty())
            {
                throw new System.IndexOutOfRangeException("error from dsa.Queue.front(), is empty");
            }
            return _queue[i_front];
        }

        public T back()
        {
            if (empty())
            {
                throw new System.IndexOutOfRangeException("error from dsa.Queue.bottom(), queue is empty...");
            }
            // The slot before the tail holds the newest item; adding _capacity turns tail 0 into
            // the last slot instead of -1.
            return _queue[(i_tail + _capacity - 1) % _capacity];
        }

        public void clear()
        {
            if (!empty())
            {
                // Only the indices are reset; the old items stay in the array until later enqueues
                // overwrite them.
                i_front = i_tail = 0;
            }
        }

    }
}
