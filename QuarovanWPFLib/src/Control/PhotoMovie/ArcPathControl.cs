/*
 * Draws either a straight line or a curved arc between the Begin and End points, with the amount
 * of bend set by Peak. Its geometry is rebuilt on every render. DoRender checks the control's
 * state and arguments, then calls RecreateGeometry, and finally draws the stored Geometry through
 * RenderBody. RecreateGeometry first maps both points through the matrix, with x stretched by the
 * aspect ratio. It builds the curve once to measure it, trims it to BeginPos and EndPos, and then
 * builds it again between the trimmed points.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// 弓形線を表現するコントロール
    /// </summary>
    public class ArcPathControl : PathControl
    {
        /// <summary>
        /// Stroke width scaled by the horizontal scale of the render matrix; it is set only inside
        /// RecreateGeometry, so it reads 0 until the first render.
        /// </summary>
        private double _activestroknewidth;

        private class ArcParam
        {
            public double Length { get; set; }
            public double Degree { get; set; }
        }

        /// <summary>
        /// バインドできるプロパティの列挙
        /// </summary>
        protected override void DataBinding()
        {
            // Begin, End and Peak are bound before the base class binds its own properties.
            DoBind(BeginProperty);
            DoBind(EndProperty);
            DoBind(PeakProperty);

            base.DataBinding();
        }

        #region 依存関係プロパティ

        public static readonly DependencyProperty BeginProperty = DependencyProperty.Register("Begin", typeof(Point), typeof(ArcPathControl), new FrameworkPropertyMetadata(new Point(0, 0),
                       FrameworkPropertyMetadataOptions.AffectsRender,
                        new PropertyChangedCallback(OnChangedParam)));
        public static readonly DependencyProperty EndProperty = DependencyProperty.Register("End", typeof(Point), typeof(ArcPathControl), new FrameworkPropertyMetadata(new Point(0, 0),
                       FrameworkPropertyMetadataOptions.AffectsRender,
                        new PropertyChangedCallback(OnChangedParam)));
        public static readonly DependencyProperty PeakProperty = DependencyProperty.Register("Peak", typeof(double), typeof(ArcPathControl), new FrameworkPropertyMetadata(0.0,
                       FrameworkPropertyMetadataOptions.AffectsRender,
                        new PropertyChangedCallback(OnChangedParam)));

        /// <summary>
        /// The value returned here is the one cached by RecreateGeometry, not StrokeWidth itself.
        /// </summary>
        protected override double ActiveStrokeWidth
        {
            get { return _activestroknewidth; }
        }

        /// <summary>
        /// 始点
        /// </summary>
        public Point Begin
        {
            get { return (Point)GetValue(BeginProperty); }
            set { SetValue(BeginProperty, value); }
        }

        /// <summary>
        /// 終点
        /// </summary>
        public Point End
        {
            get { return (Point)GetValue(EndProperty); }
            set { SetValue(EndProperty, value); }
        }

        /// <summary>
        /// 山の高さ
        /// arcはPeakの値が0から0.5の間なら0.5の時に半円になるように高さを調整される
        /// </summary>
        public double Peak
        {
            get { return (double)GetValue(PeakProperty); }
            set { SetValue(PeakProperty, value); }
        }

        public static void OnChangedParam(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
        }
        #endregion

        /// <summary>
        /// 描画(子で描画内容を実装)
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="rendertarget"></param>
        public override void DoRender(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            // AnimationTime is refreshed before the Active and Visibility checks, so it advances
            // even when nothing is drawn.
            AnimationTime = StageSelect(CurrentTime);
            if (!Active)
                return;

            if (Visibility != Visibility.Visible)
                return;

            if (null == rendertarget)
            {
                throw new PhotoMovieException(BasicErrorCode.InvalidArgument, "rendertarget", this.GetType());
            }
            if (null == matrix)
            {
                throw new PhotoMovieException(BasicErrorCode.InvalidArgument, "matrix", this.GetType());
            }
            AnimationTime = StageSelect(CurrentTime);

            try
            {
                // The geometry is built in coordinates that are already transformed, so the body
                // is drawn with the Normalize matrix and a vertical scale of 1 / aspect_ratio.
                double aspect_ratio = rendertarget.GetAspectRatio();

                RecreateGeometry(rendertarget, matrix);

                //線の描画
                RenderBody(rendertarget, DesignMatrix4x4.Normalize, 1, 1 / aspect_ratio);
            }
            finally
            {
                // The aspect ratio is set to 0 here even when geometry creation throws, because
                // RecreateGeometry switches it to 1.
                rendertarget.SetAspectRatio(0);
            }
        }

        /// <summary>
        /// Worked example: (0,0) to (3,4) gives Length 5 and Degree about 53.13. Atan2 returns
        /// values from -180 to 180, so (1,-1) gives -45.
        /// </summary>
        private ArcParam CalcLength(Point bp, Point ep)
        {
            ArcParam param = new ArcParam();

            double dx = ep.X - bp.X;
            double dy = ep.Y - bp.Y;
            param.Length = Math.Sqrt(dx * dx + dy * dy);
            // Vertical and horizontal chords are handled first; other chords take their angle from
            // Atan2 so it agrees with the axis cases.
            if (dx == 0)
                param.Degree = (dy < 0) ? 270 : 90;
            else if (dy == 0)
                param.Degree = (dx < 0) ? 180 : 0;
            else
                param.Degree = Math.Atan2(dy, dx) * 180 / Math.PI;

            return param;
        }

        /// <summary>
        /// 座標が変更されたら、設定する
        /// </summary>
        private void RecreateGeometry(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix)
        {
            if (null != Geometry)
            {
                Geometry.Dispose();
                Geometry = null;
            }

            double aspect_ratio = rendertarget.GetAspectRatio();
            // Switching to 1 lets the aspect correction be folded into real_matrix instead of
            // being applied by the target.
            rendertarget.SetAspectRatio(1);

            //縦横比を無視して描画する
            DesignMatrix4x4 real_matrix = new DesignMatrix4x4();
            real_matrix.Copy(matrix);
            // Scaling x by the aspect ratio makes the curve keep its shape in screen space rather
            // than in normalized space.
            MatrixCalculator.MatrixScaling(real_matrix, aspect_ratio, 1, 1);

            Point begin = Begin;
            Point end = End;
            begin = MatrixCalculator.Mul(begin, real_matrix);
            end = MatrixCalculator.Mul(end, real_matrix);

            _activestroknewidth = StrokeWidth * MatrixCalculator.CalcScaleHorz(real_matrix);

            CD2DPathGeometry tempath = null;
            ArcParam param = CalcLength(begin, end);
            double length = param.Length;

            /// ピークが0から0.5の場合は、半円になるように調整を加える
            /// 0.5より大きい値の場合は、調整がいらない
            /// ピークの値が半円になる値から縮小している割合分、縦の半径をあらかじめ調整しておく
            double peak = Math.Abs(Peak);
            // Here Peak is the arc's height as a fraction of the chord. A circle through the chord
            // with sagitta h = pL has radius pL/2 + L/(8p). For L = 100 and p = 0.5 this gives 50,
            // a half circle; for p = 0.25 it gives 62.5. When peak is 0 the result is unused,
            // because a line is drawn instead.
            if (peak <= 0.5)
            {
                length = length * peak * 0.5 + length * 0.125 / peak;
            }
            else
            {
                // Above 0.5 an ellipse is used instead: the radius along the chord is L/2 and the
                // cross radius is L/2·2p = pL. For example, L = 100 and p = 1 gives radii 50 and
                // 100.
                length = length / 2;
            }

            try
            {
                tempath = new CD2DPathGeometry();

                // The sign of Peak chooses the sweep direction (ClockWise when Peak ≥ 0). The
                // absolute value chooses the shape.
                if (peak == 0)
                    tempath.CreateLine(begin, end);
                else if (peak <= 0.5)
                    tempath.CreateArcPath(new ArcPathData()
                    {
                        Begin = begin,
                        End = end,
                        Radius = new Size(length, length),
                        Angle = param.Degree,
                        ClockWise = (Peak >= 0),
                    });
                else
                    tempath.CreateArcPath(new ArcPathData()
                    {
                        Begin = begin,
                        End = end,
                        Radius = new Size(length, length * peak * 2),
                        Angle = param.Degree,
                        ClockWise = (Peak >= 0),
                    });


                //長さを少し補正する
                //マトリクスの値により補正する値が違うので
                DesignMatrix4x4 temp_matrix = new DesignMatrix4x4();
                // Measuring at 1024× scale with a tolerance of templength/1024/2 gives finer
                // sampling. The points found are then divided by 1024 to return to the original
                // units.
                MatrixCalculator.MatrixScaling(temp_matrix, 1024, 1024, 1);
                double templength = tempath.GetLength(rendertarget, temp_matrix);
                PositionGetter temp_pos = new PositionGetter();
                // BeginPos and EndPos are multiplied by the measured length, so they act as
                // fractions along the curve.
                tempath.GetPoint(rendertarget, temp_matrix, BeginPos * templength, templength / 1024 / 2, temp_pos);
                begin = temp_pos.Pos;
                begin.X /= 1024;
                begin.Y /= 1024;
                tempath.GetPoint(rendertarget, temp_matrix, EndPos * templength, templength / 1024 / 2, temp_pos);
                end = temp_pos.Pos;
                end.X /= 1024;
                end.Y /= 1024;

                // The measuring geometry is disposed before the final geometry is created from the
                // trimmed endpoints.
                tempath.Dispose();

                tempath = new CD2DPathGeometry();

                // The same radii and rotation are reused, so the trimmed curve is built with the
                // same parameters as the measured one.
                if (Peak == 0)
                    tempath.CreateLine(begin, end);
                else if (peak <= 0.5)
                    tempath.CreateArcPath(new ArcPathData()
                    {
                        Begin = begin,
                        End = end,
                        Radius = new Size(length, length),
                        Angle = param.Degree,
                        ClockWise = (Peak >= 0),
                    });
                else
                    tempath.CreateArcPath(new ArcPathData()
                    {
                        Begin = begin,
                        End = end,
                        Radius = new Size(length, length * peak * 2),
                        Angle = param.Degree,
                        ClockWise = (Peak >= 0),
                    });

                // Ownership passes to Geometry. tempath is cleared so that the finally block does
                // not dispose it.
                Geometry = tempath;
                tempath = null;
            }
            finally
            {
                // Any geometry left here belongs to a build that failed partway, so it is
                // released.
                if (tempath != null)
                {
                    tempath.Dispose();
                }
            }
        }
    }
}
