/*
 * Static helpers for logging, squaring and packing ints, floats and doubles into a byte array and
 * reading them back. Each writer and reader advances the ref startIndex past its bytes so calls
 * chain; for example, writeInt32 then writeDouble from 0 leaves it at 12. Reads must follow the
 * same order and types.
 */
using System;
using UnityEngine;

namespace utils
{
    public class Utils
    {
        /// <summary>
        /// The private constructor keeps callers from creating instances, leaving only the static
        /// members in use.
        /// </summary>
        private Utils()
        {

        }

        ~Utils()
        {

        }

        //Log系列的函数
        public static void Log(string info)
        {
            Debug.Log(info);
        }

        public static float square(float x)
        {
            return x * x;
        }

        public static void writeInt32(int value, byte[] bytes, ref int startIndex)
        {
            // Bytes come out in the machine's byte order, as given by BitConverter.IsLittleEndian,
            // so a machine with the other order reads different values.
            byte[] tmp = BitConverter.GetBytes(value);
            foreach (var v in tmp)
            {
                bytes[startIndex++] = v;
            }
        }

        public static void writeFloat(float value, byte[] bytes, ref int startIndex)
        {
            byte[] tmp = BitConverter.GetBytes(value);
            foreach (var v in tmp)
            {
                bytes[startIndex++] = v;
            }
        }

        public static void writeDouble(double value, byte[] bytes, ref int startIndex)
        {
            byte[] tmp = BitConverter.GetBytes(value);
            foreach (var v in tmp)
            {
                bytes[startIndex++] = v;
            }
        }

        public static int getInt32(byte[] bytes, ref int startIndex)
        {
            int ret = BitConverter.ToInt32(bytes, startIndex);
            // startIndex advances only after a successful read; BitConverter throws if fewer than
            // 4 bytes remain, leaving it unchanged.
            startIndex += 4;
            return ret;
        }

        public static float getFloat(byte[] bytes, ref int startIndex)
        {
            float ret = BitConverter.ToSingle(bytes, startIndex);
            startIndex += 4;
            return ret;
        }

        public static double getDouble(byte[] bytes, ref int startIndex)
        {
            double ret = BitConverter.ToDouble(bytes, startIndex);
            startIndex += 8;
            return ret;
        }
    }

}
