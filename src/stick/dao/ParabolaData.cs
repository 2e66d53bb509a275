/*
 * Holds binary-serializable tables of parabola coefficients and height bounds, each indexed by an
 * evenly spaced angle or x step. Each type writes and reads its fields in one fixed order through
 * the Utils helpers. startIndex is passed by ref through every call, so records chain one after
 * another in a single buffer. The list types store two doubles, an Int32 count, and then that many
 * fixed-size records. size() gives the byte count for the buffer before ToBytes. Reading must
 * mirror writing exactly, because nothing but the count describes the layout.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace stick.dao
{
    public struct ParabolaBorder
    {
        //极坐标注角度
        public double theta_low;
        /// <summary>
        /// ArrowManager.isInRange treats this as the lowest height reachable at this x and reports
        /// theta_low when a target is below it.
        /// </summary>
        public double low;

        //极坐标注角度
        public double theta_high;
        /// <summary>
        /// Upper height bound at this x; a target above it makes isInRange report theta_high.
        /// </summary>
        public double high;

        /// <summary>
        /// Writes 32 bytes in the order theta_low, low, theta_high, high, which is the same order
        /// FromBytes reads.
        /// </summary>
        public void toBytes(byte[] bytes, ref int startIndex)
        {
            Utils.writeDouble(theta_low, bytes, ref startIndex);
            Utils.writeDouble(low, bytes, ref startIndex);

            Utils.writeDouble(theta_high, bytes, ref startIndex);
            Utils.writeDouble(high, bytes, ref startIndex);
        }

        public static void FromBytes(out ParabolaBorder pb, byte[] bytes, ref int startIndex)
        {
            pb.theta_low = Utils.getDouble(bytes, ref startIndex);
            pb.low = Utils.getDouble(bytes, ref startIndex);

            pb.theta_high = Utils.getDouble(bytes, ref startIndex);
            pb.high = Utils.getDouble(bytes, ref startIndex);
        }

        /// <summary>
        /// Four 8-byte doubles; this must change together with toBytes and FromBytes.
        /// </summary>
        public static int size()
        {
            return 32;
        }
    }

    public struct Parabola
    {
        public double theta;
        /// <summary>
        /// The curve is y = (a*x + b)*x at horizontal distance x, as evaluated in
        /// ArrowManager.getParabolaTheta.
        /// </summary>
        public double a, b;

        public void toBytes(byte[] bytes, ref int startIndex)
        {
            Utils.writeDouble(theta, bytes, ref startIndex);
            Utils.writeDouble(a, bytes, ref startIndex);
            Utils.writeDouble(b, bytes, ref startIndex);
        }

        public static void FromBytes(out Parabola p, byte[] bytes, ref int startIndex)
        {
            p.theta = Utils.getDouble(bytes, ref startIndex);
            p.a = Utils.getDouble(bytes, ref startIndex);
            p.b = Utils.getDouble(bytes, ref startIndex);
        }

        public static int size()
        {
            // Three doubles, so 24 bytes per record.
            return 3 * 8;
        }
    }

    /// <summary>
    /// Entry i stands for the angle startTheta + i*deltaTheta. getParabolaTheta relies on this to
    /// turn a search index back into an angle, so entries must stay in angle order.
    /// </summary>
    public struct ParabolaList
    {
        public double startTheta;
        public double deltaTheta;
        public List<Parabola> parabolas;

        public void ToBytes(byte[] bytes, ref int startIndex)
        {
            Utils.writeDouble(startTheta, bytes, ref startIndex);
            Utils.writeDouble(deltaTheta, bytes, ref startIndex);

            // The count comes before the records so FromBytes knows how many 24-byte parabolas
            // follow.
            Utils.writeInt32(parabolas.Count, bytes, ref startIndex);
            for (int i = 0; i < parabolas.Count; ++i)
            {
                parabolas[i].toBytes(bytes, ref startIndex);
            }


        }

        public static void FromBytes(out ParabolaList curve, byte[] bytes, ref int startIndex)
        {
            curve.startTheta = Utils.getDouble(bytes, ref startIndex);
            curve.deltaTheta = Utils.getDouble(bytes, ref startIndex);

            int pCnt = Utils.getInt32(bytes, ref startIndex);
            // 2048 is only the starting capacity; a larger stored count still loads because the
            // list grows.
            curve.parabolas = new List<Parabola>(2048);
            for (int i = 0; i < pCnt; ++i)
            {
                Parabola parabola;
                Parabola.FromBytes(out parabola,
                               bytes, ref startIndex);
                curve.parabolas.Add(parabola);
            }
        }

        public int size()
        {
            // Example: 3 parabolas give 16 + 4 + 3*24 = 92 bytes.
            return 2 * 8 + 4 + Parabola.size() * parabolas.Count;
        }
    }

    /// <summary>
    /// Bounds for each x step; isInRange picks entry (int)((x - startX) / deltaX).
    /// </summary>
    public struct BorderList
    {
        public double startX;
        public double deltaX;
        public List<ParabolaBorder> borders;

        public void ToBytes(byte[] bytes, ref int startIndex)
        {
            Utils.writeDouble(startX, bytes, ref startIndex);
            Utils.writeDouble(deltaX, bytes, ref startIndex);

            Utils.writeInt32(borders.Count, bytes, ref startIndex);
            for (int i = 0; i < borders.Count; ++i)
            {
                borders[i].toBytes(bytes, ref startIndex);
            }
        }

        public static void FromBytes(out BorderList range, byte[] bytes,
                                    ref int startIndex)
        {
            range.startX = Utils.getDouble(bytes, ref startIndex);
            range.deltaX = Utils.getDouble(bytes, ref startIndex);

            int bCnt = Utils.getInt32(bytes, ref startIndex);
            // 1024 is only the starting capacity; the loop adds every record the count announces.
            range.borders = new List<ParabolaBorder>(1024);
            for (int i = 0; i < bCnt; ++i)
            {
                ParabolaBorder border;
                ParabolaBorder.FromBytes(out border, bytes, ref startIndex);
                range.borders.Add(border);
            }
        }

        public int size()
        {
            // Example: 2 borders give 16 + 4 + 2*32 = 84 bytes.
            return 2 * 8 + 4 + ParabolaBorder.size() * borders.Count;
        }
    }
}
