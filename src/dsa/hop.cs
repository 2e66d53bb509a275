/*
 * Static helpers that fold an array into one value. accumulate starts from an initial value and
 * applies op(result, element) to each element from left to right, over either the whole array or a
 * slice given by a start index and a length. map and reduce return the type's default value.
 */
using UnityEngine;

namespace dsa
{
    public class hop
    {

        public hop()
        {

        }

        public static T map<T>()
        {
            return default;
        }

        public static T reduce<T>()
        {
            return default;
        }

        /// <summary>
        /// 从initValue开始, 用op依次累加数组中的元素
        /// </summary>
        public static T accumulate<T>(T[] array, T initValue, AccumulateFunc<T> op)
        {
            return accumulate(array, 0, array.Length, initValue, op);
        }

        public static T accumulate<T>(T[] array, int index, int length, T initValue, AccumulateFunc<T> op)
        {
            T res = initValue;
            // Length 0 returns initValue unchanged. For example, [1, 2, 3] folded from 0 with
            // addition gives ((0 + 1) + 2) + 3 = 6. A slice running past the array end throws
            // IndexOutOfRangeException.
            for (int i = 0; i < length; i++)
            {
                res = op(res, array[index + i]);
            }
            return res;
        }


        public static TResult accumulate<TResult, TValue>(TValue[] arr, TResult initValue, AccumulateFunc2<TResult, TValue> op)
        {
            return accumulate(arr, 0, arr.Length, initValue, op);
        }
        public static TResult accumulate<TResult, TValue>(TValue[] arr, int index, int len, TResult initValue, AccumulateFunc2<TResult, TValue> op)
        {
            TResult res = initValue;
            // The same fold, but the result type may differ from the element type, as when Server
            // sums skill levels over upgrade_info items.
            for (int i = 0; i < len; i++)
            {
                res = op(res, arr[index + i]);
            }
            return res;
        }
    }
}
