/*
 * Produces an easing curve that follows the straight line plus a deterministic offset chosen by
 * Seed. Time is cut into Count equal sections. Each inner boundary gets a fixed offset in -1..1,
 * scaled by Power, and EaseInCore blends the two boundary offsets of the current section with a
 * smoothstep. Because the first and last boundaries have offset 0, time 0 and time 1 map to
 * themselves.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// Seedから決まる揺れを直線に加えるイージング関数
    /// Count個の区間の境目にSeedごとに一定の揺れ(-Power..Power)を置き、始点と終点は動かさない
    /// </summary>
    public class WiggleEase : EasingFunctionBase
    {
        #region 依存関係プロパティ
        public static readonly DependencyProperty SeedProperty =
            DependencyProperty.Register("Seed", typeof(int), typeof(WiggleEase), new PropertyMetadata(0));
        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register("Count", typeof(int), typeof(WiggleEase), new PropertyMetadata(5));
        public static readonly DependencyProperty PowerProperty =
            DependencyProperty.Register("Power", typeof(double), typeof(WiggleEase), new PropertyMetadata(0.1));

        public int Seed
        {
            get { return (int)GetValue(SeedProperty); }
            set { SetValue(SeedProperty, value); }
        }

        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        public double Power
        {
            get { return (double)GetValue(PowerProperty); }
            set { SetValue(PowerProperty, value); }
        }
        #endregion

        #region オーバーライド
        protected override double EaseInCore(double normalizedTime)
        {
            int count = Count;
            // A zero or negative Count disables the wiggle and returns the time unchanged.
            if (count < 1)
            {
                return normalizedTime;
            }
            double x = normalizedTime * count;
            // Clamped so that time 1.0 falls in the last section with f = 1. With Count 5 and time
            // 0.37, x is 1.85, the section is 1, and f is 0.85, which smooths to about 0.939.
            int i = Math.Min((int)Math.Floor(x), count - 1);
            double f = x - i;
            // smoothstep between the offsets at both ends of the section
            f = f * f * (3 - 2 * f);
            double a = Knot(i, count);
            return normalizedTime + Power * (a + (Knot(i + 1, count) - a) * f);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new WiggleEase();
        }
        #endregion

        #region 非公開メソッド
        /// <summary>
        /// k番目の境目の揺れ(-1..1)。0番目とcount番目は0
        /// </summary>
        private double Knot(int k, int count)
        {
            if (k <= 0 || k >= count)
            {
                return 0.0;
            }
            // Seed and k are combined and hashed, and the 32-bit result is scaled to -1..1, so the
            // same Seed and k always give the same offset.
            return SolidRandomGenerator.Hash((uint)Seed * 0x9E3779B9u + (uint)k) / (double)uint.MaxValue * 2.0 - 1.0;
        }
        #endregion
    }
}
