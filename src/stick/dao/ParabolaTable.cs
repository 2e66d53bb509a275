/*
 * Builds the arrow trajectory tables for three launch speeds and writes them to one binary file.
 * For each speed, buildParabolas samples launch angles from -90° to 45° in steps of 0.2°, and
 * buildBorders splits the horizontal distance into 0.1 slices, keeping the lowest and the highest
 * height over each. write first adds up the byte sizes to allocate the buffer, then writes the
 * count and, for each speed, its value, curves and borders in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using utils;

namespace stick.dao
{
    /// <summary>
    /// 生成弓箭的抛物线表parabola_predict.bin：int32速度个数，然后每个速度依次是float速度、
    /// ParabolaList、BorderList，与ArrowManager.loadParabolaConfig读取的顺序一致
    /// </summary>
    public class ParabolaTable
    {
        const double gravity = 9.8;
        const double startTheta = -Math.PI / 2;
        const double endTheta = Math.PI / 4;
        const double deltaTheta = Math.PI / 900;
        const double deltaX = 0.1;

        /// <summary>
        /// 18: 弓箭手和风筝; 30: 箭的默认速度; 35: 箭雨道具
        /// </summary>
        static readonly float[] velocitys = new float[] { 18, 30, 35 };

        public static void write(string path)
        {
            ParabolaList[] curves = new ParabolaList[velocitys.Length];
            BorderList[] ranges = new BorderList[velocitys.Length];
            // Four bytes go to the leading int32 count; each speed then adds 4 for its float plus
            // the sizes of its two lists.
            int size = 4;
            for (int i = 0; i < velocitys.Length; ++i)
            {
                curves[i] = buildParabolas(velocitys[i]);
                ranges[i] = buildBorders(velocitys[i], curves[i]);
                size += 4 + curves[i].size() + ranges[i].size();
            }

            byte[] bytes = new byte[size];
            int index = 0;
            Utils.writeInt32(velocitys.Length, bytes, ref index);
            for (int i = 0; i < velocitys.Length; ++i)
            {
                Utils.writeFloat(velocitys[i], bytes, ref index);
                curves[i].ToBytes(bytes, ref index);
                ranges[i].ToBytes(bytes, ref index);
            }
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// 从-90度到45度的轨迹 y = (a*x + b)*x。在射程v*v/g以内，任一水平距离上的最高点所需角度
        /// 都不小于45度，所以这一段里高度随角度(下标)单调上升，二分查找才成立
        /// </summary>
        static ParabolaList buildParabolas(double v)
        {
            ParabolaList list;
            list.startTheta = startTheta;
            list.deltaTheta = deltaTheta;
            list.parabolas = new List<Parabola>();
            // (45° - (-90°)) / 0.2° = 675 steps, and the +1 keeps both end angles, giving 676
            // curves. Rounding keeps floating error from dropping the last one.
            int count = (int)Math.Round((endTheta - startTheta) / deltaTheta) + 1;
            for (int i = 0; i < count; ++i)
            {
                Parabola p;
                p.theta = startTheta + i * deltaTheta;
                double cos = Math.Cos(p.theta);
                p.b = Math.Tan(p.theta);
                // Height is x·tanθ - g·x²/(2v²cos²θ). For 45° at v = 30 this gives a =
                // -9.8/(2·900·0.5) ≈ -0.01089 with b = 1.
                p.a = -gravity / (2 * v * v * cos * cos);
                list.parabolas.Add(p);
            }
            return list;
        }

        /// <summary>
        /// 第i项管[i*deltaX, (i+1)*deltaX)这一段：low/high取这段两端都能打到的范围(最低、最高的
        /// 轨迹)，这样isInRange判为可达的点，表里一定有一条轨迹在它下方、一条在它上方
        /// </summary>
        static BorderList buildBorders(double v, ParabolaList curves)
        {
            Parabola lowest = curves.parabolas[0];
            Parabola highest = curves.parabolas[curves.parabolas.Count - 1];
            BorderList list;
            list.startX = 0;
            list.deltaX = deltaX;
            list.borders = new List<ParabolaBorder>();
            // 多出一项，容下x正好等于v*v/g时的下标
            int count = (int)(v * v / gravity / deltaX) + 2;
            for (int i = 0; i < count; ++i)
            {
                double x0 = i * deltaX, x1 = x0 + deltaX;
                ParabolaBorder border;
                border.theta_low = lowest.theta;
                // The lowest curve takes the higher of its two end heights and the highest curve
                // the lower, so each border is one that both ends of the slice reach.
                border.low = Math.Max(height(lowest, x0), height(lowest, x1));
                border.theta_high = highest.theta;
                border.high = Math.Min(height(highest, x0), height(highest, x1));
                list.borders.Add(border);
            }
            return list;
        }

        static double height(Parabola p, double x)
        {
            // Horner form of a·x² + b·x. With the 45° curve at v = 30 and x = 10, (−0.1089 + 1)·10
            // ≈ 8.91.
            return (p.a * x + p.b) * x;
        }
    }
}
