/*
 * Draws a decorative frame cut from one source image: a nine-slice frame around a rectangle, a
 * three-part frame along a top or bottom edge, or a mask frame over a whole render target. An Init
 * overload must run first. It loads the image, turns the given cell sizes into pixel column widths
 * and row heights, builds the normalized 3x3 source split, and copies the middle edge cells into
 * their own textures so they can be repeated. DoRender and DoRenderMaskFrame then work out the
 * on-screen corner sizes and render the frame through the private DoRender, either into a
 * transparent offscreen texture that is drawn through the caller's matrix or straight into the
 * target for the mask. FrameImage, CellWidth, CellHeight and SourceSplit are the state every
 * drawing path reads, and after Dispose sets FrameImage to null the drawing methods return at
 * once.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Effect;

namespace Quarovan.WPFLib.Control
{
    public class FrameImageSet : IDisposable
    {
        /// <summary>
        /// Transparent black used to clear each offscreen texture before the frame is drawn into
        /// it, so any part the frame does not cover stays see-through when the texture is
        /// composited.
        /// </summary>
        private static DesignColor _clearcolor = new DesignColor() { Alpha = 0.0, Red = 0, Green = 0, Blue = 0 };
        /// <summary>
        /// Upper bound on the share of the target width or height that the two mask corners may
        /// take together; DoRenderMaskFrame scales every corner size down to meet it.
        /// </summary>
        private static readonly double _maskMaxRate = 0.95;    // 1.0にするとマスクフレームが出ないためギリギリで0.95を限界とした

        /// <summary>
        /// The nine cells of the source image in row-major order, so each value equals row * 3 +
        /// column as CreateSourceSplit fills SourceSplit; the first three values also serve as the
        /// column index into CellWidth and the row index into CellHeight (0 first corner, 1 middle,
        /// 2 far corner).
        /// </summary>
        protected enum FramePos : int
        {
            TopLeft = 0,
            Top,
            TopRight,
            Left,
            Center,
            Right,
            BottomLeft,
            Bottom,
            BottomRight,
        }
        /// <summary>
        /// Textures indexed by EdgePos: slot 0 holds the whole source image and slots 1 to 4 hold
        /// copies of the middle edge cells. Any slot may be null when its cell has no size, and the
        /// TextureBlt methods skip null sources, so such edges draw nothing.
        /// </summary>
        protected DesignTexture[] FrameImage;

        /// <summary>
        /// Slot indexes into FrameImage; Release sizes the array to Right + 1, which is five
        /// entries.
        /// </summary>
        protected enum EdgePos : int
        {
            Source = 0,
            Top,
            Bottom,
            Left,
            Right,
        }

        private FrameRenderType _myframetype = FrameRenderType.Normal;
        /// <summary>
        /// Chosen by Init: Normal for a nine-slice ImageFrame, Horz3Part or Vert3Part for a part
        /// frame fixed to a top/bottom or a left/right edge; the public DoRender has no drawing
        /// branch for Vert3Part.
        /// </summary>
        private enum FrameRenderType
        {
            Normal,
            Horz3Part,
            Vert3Part
        }

        /// <summary>
        /// Result of CalcAroundHorz: WidthHeight holds how far the frame reaches outward on each
        /// side of the target rectangle, and Wrap holds how much of that reach overlaps back inside
        /// it.
        /// </summary>
        private class AroundResult
        {
            public AroundResult()
            {
                WidthHeight = new Thickness();
                Wrap = new Thickness();
            }

            public Thickness WidthHeight { get; set; }
            public Thickness Wrap { get; set; }
        }
        /// <summary>
        /// Holds six three-element arrays, each allocated by the constructor and settable only from
        /// inside the class.
        /// </summary>
        private class RenderParam
        {
            public RenderParam()
            {
                CellWidthTop = new double[3];
                CellWidthCenter = new double[3];
                CellWidthBottom = new double[3];
                CellHeightLeft = new double[3];
                CellHeightCenter = new double[3];
                CellHeightRight = new double[3];
            }
            public double[] CellWidthTop
            {
                get;
                private set;
            }
            public double[] CellWidthCenter
            {
                get;
                private set;
            }
            public double[] CellWidthBottom
            {
                get;
                private set;
            }
            public double[] CellHeightLeft
            {
                get;
                private set;
            }
            public double[] CellHeightCenter
            {
                get;
                private set;
            }
            public double[] CellHeightRight
            {
                get;
                private set;
            }
        }

        public FrameImageSet()
        {
        }
        /// <summary>
        /// Passes false, for which Dispose(bool) releases nothing, so the textures are freed only
        /// when Dispose is called explicitly.
        /// </summary>
        ~FrameImageSet()
        {
            Dispose(false);
        }
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes every texture still held, including the source image in slot 0, then sets
        /// FrameImage to null so later DoRender and DoRenderMaskFrame calls return without drawing;
        /// a second call finds null and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                if (FrameImage != null) {
                    foreach (var t in FrameImage) {
                        if (t != null) {
                            t.Dispose();
                        }
                    }
                    FrameImage = null;
                }

            }
        }
        #endregion

        /// <summary>
        /// Tells DoRenderNormal whether letting the width drive corner size still fits vertically.
        /// It sizes the left corner so that the inward-overlapping parts of both corners take
        /// remain of sz.Width, derives the corner height through the pixel ratio and aspect, and
        /// compares the total vertical overlap of top and bottom corners with sz.Height. Returns
        /// true when no corner wraps vertically.
        /// </summary>
        private bool CheckWidth(double remain, Size sz, double aspect)
        {
            double width;
            width = CellWidth[(int)FramePos.TopLeft] * FrameWrap.Left +
                    CellWidth[(int)FramePos.TopRight] * FrameWrap.Right;
            // With no horizontal wrap the divisor would be zero; 0.05 keeps it finite, the same
            // fallback DoRenderNormal uses.
            if (width <= 0) {
                width = 0.05;
            }
            width = CellWidth[(int)FramePos.TopLeft] * remain / width;
            var wwidth = sz.Width * width;

            width = CellHeight[(int)FramePos.TopLeft] * FrameWrap.Top +
                    CellHeight[(int)FramePos.TopRight] * FrameWrap.Bottom;
            if (width <= 0) {
                return true;
            }
            // Example: corner cells 40 by 40 px, every wrap 0.5, remain 0.2, sz 1000 by 500 and
            // aspect 1 make the left corner 1000 * 40 * 0.2 / 40 = 200 wide; the vertical overlap
            // is then 40 / 40 * (40 / 40) * 200 = 200, which fits in 500, so the result is true.
            width = width / CellHeight[(int)FramePos.TopLeft] *
                      (CellHeight[(int)FramePos.TopLeft] / CellWidth[(int)FramePos.TopLeft]) *
                      wwidth * aspect;

            return (width <= sz.Height);
        }
        /// <summary>
        /// Mirror of CheckWidth for when height drives corner size: the top corner is sized so the
        /// overlapping parts of the top and bottom corners take remain of sz.Height, its width
        /// follows by dividing by aspect, and the total horizontal overlap must fit in sz.Width.
        /// </summary>
        private bool CheckHeight(double remain, Size sz, double aspect)
        {
            double height;
            height = CellHeight[(int)FramePos.TopLeft] * FrameWrap.Top +
                     CellHeight[(int)FramePos.TopRight] * FrameWrap.Bottom;
            if (height <= 0) {
                height = 0.05;
            }
            height = CellHeight[(int)FramePos.TopLeft] * remain / height;
            var hheight = sz.Height * height;

            height = CellWidth[(int)FramePos.TopLeft] * FrameWrap.Left +
                     CellWidth[(int)FramePos.TopRight] * FrameWrap.Right;
            if (height <= 0) {
                return true;
            }
            height = height / CellWidth[(int)FramePos.TopLeft] *
                      (CellWidth[(int)FramePos.TopLeft] / CellHeight[(int)FramePos.TopLeft]) *
                      hheight / aspect;

            return (height <= sz.Width);
        }
        /// <summary>
        /// Draws the frame around rc, which is in the space that mat maps onto the render target;
        /// aspect and basesize feed the corner-size arithmetic. Nothing is drawn before an Init has
        /// filled FrameImage, or after Dispose.
        /// </summary>
        public void DoRender(CD2DRenderTarget rendertarget, Rect rc,
                     DesignMatrix4x4 mat, double aspect, Size basesize)
        {
            if (FrameImage == null) {
                return;
            }
            if (_myframetype == FrameRenderType.Normal) {
                // Note the argument order: FrameSpacingVert lands in heightspace and
                // FrameSpacingHorz in widthspace.
                DoRenderNormal(rendertarget, rc, mat, aspect, FrameSpacingVert, FrameSpacingHorz, basesize);
            }
            else if (_myframetype == FrameRenderType.Horz3Part) {
                DoRenderHorzPart(rendertarget, rc, mat, aspect, basesize);
            }
            else {
                // 縦は今は無し
            }
        }
        /// <summary>
        /// Sizes the two end cells of a horizontal part frame. Each end's width is chosen so that
        /// the wrapped parts of both ends together take (1 - FrameSpacing) of basesize.Width,
        /// scaled by adjustrate. The frame's height follows from the left end, or from the right
        /// end when the left is empty, through the pixel ratio and aspect. Only the side named by
        /// FrameEdge gets a height; the other stays 0.
        /// </summary>
        private AroundResult CalcAroundHorz(double aspect, Size basesize, double adjustrate)
        {
            double top, bottom;
            double width;
            width = CellWidth[(int)FramePos.TopLeft] * FrameWrap.Left +
                    CellWidth[(int)FramePos.TopRight] * FrameWrap.Right;
            // Keeps the divisor non-zero when neither end wraps.
            if (width <= 0) {
                width = (CellWidth[(int)FramePos.TopLeft] + CellWidth[(int)FramePos.TopRight]) * 0.05;
            }
            var wwidthsrc = basesize.Width * (CellWidth[(int)FramePos.TopLeft] * (1 - FrameSpacing)) / width * adjustrate;
            var wwidthdest = basesize.Width * (CellWidth[(int)FramePos.TopRight] * (1 - FrameSpacing)) / width * adjustrate;

            top = bottom = 0;
            double tofs = 0, bofs = 0;
            if (FrameEdge == EdgeParam.Top) {
                if (wwidthsrc > 0) {
                    // For a top-edge frame CellHeight[TopLeft] holds the full source height, so
                    // this keeps the image's own proportions, stretched by aspect.
                    top = wwidthsrc * aspect * CellHeight[(int)FramePos.TopLeft] / CellWidth[(int)FramePos.TopLeft];
                }
                else {
                    // When the left end has no width, the right end's width is used instead.
                    top = wwidthdest * aspect * CellHeight[(int)FramePos.TopLeft] / CellWidth[(int)FramePos.TopRight];
                }
                tofs = top * FrameWrap.Top;
            }
            else {
                if (wwidthsrc > 0) {
                    // For a bottom-edge frame the full source height sits in CellHeight[TopRight].
                    bottom = wwidthsrc * aspect * CellHeight[(int)FramePos.TopRight] / CellWidth[(int)FramePos.TopLeft];
                }
                else {
                    bottom = wwidthdest * aspect * CellHeight[(int)FramePos.TopRight] / CellWidth[(int)FramePos.TopRight];
                }
                bofs = bottom * FrameWrap.Bottom;
            }
            // Wrap amounts: how far each end extends back inside the target rectangle.
            var l = wwidthsrc * FrameWrap.Left;
            var r = wwidthdest * FrameWrap.Right;
            var res = new AroundResult() {
                WidthHeight = new Thickness(wwidthsrc, top, wwidthdest, bottom),
                Wrap = new Thickness(l, tofs, r, bofs)
            };

            return res;
        }
        /// <summary>
        /// Draws a frame fixed to the top or bottom edge. It sizes the ends with CalcAroundHorz and
        /// grows rc outward into rc2. It then either shrinks everything to fit (AutoFit) or widens
        /// rc2 so both ends fit. Finally it renders into an offscreen texture covering rc2 and
        /// draws that through mat.
        /// </summary>
        private void DoRenderHorzPart(CD2DRenderTarget rendertarget, Rect rc,
                     DesignMatrix4x4 mat, double aspect, Size basesize)
        {
            // A negative spacing is clamped and stored back into FrameSpacing, so it stays 0 for
            // later calls as well.
            if (FrameSpacing < 0) {
                FrameSpacing = 0;
            }
            AroundResult ar1 = CalcAroundHorz(aspect, basesize, 1);

            var rc2 = new Rect();
            // rc2 starts at rc, pushed out by each side's full reach and pulled back in by the
            // part that wraps over rc.
            rc2.X = rc.X - ar1.WidthHeight.Left + ar1.Wrap.Left;
            rc2.Y = rc.Y - ar1.WidthHeight.Top + ar1.Wrap.Top;
            rc2.Width = rc.Right + ar1.WidthHeight.Right - ar1.Wrap.Right - rc2.X;
            rc2.Height = rc.Bottom + ar1.WidthHeight.Bottom - ar1.Wrap.Bottom - rc2.Y;
            var ofs = new Thickness();
            if (AutoFit) {  // 自動調整モードならば、表示領域に収まるように調整
                double rate = 1.0;      // 調整比率
                // 左右がはみ出ている場合は比率を抑える
                if (ar1.Wrap.Left > rc.Width * rate) {
                    // Each check compares against rc * rate, so rate ends as the largest
                    // overlap-to-size ratio; for example, a Wrap.Left of 300 over an rc.Width of
                    // 200 gives 1.5.
                    rate = ar1.Wrap.Left / rc.Width;
                }
                if (ar1.Wrap.Right > rc.Width * rate) {
                    rate = ar1.Wrap.Right / rc.Width;
                }
                // 上下がはみ出ている場合は比率を抑える
                if (ar1.Wrap.Top > rc.Height * rate) {
                    rate = ar1.Wrap.Top / rc.Height;
                }
                if (ar1.Wrap.Bottom > rc.Height * rate) {
                    rate = ar1.Wrap.Bottom / rc.Height;
                }
                if (rate > 1.0) {
                    // Inverting gives the shrink factor, 1 / 1.5 = 0.667 in that example, and
                    // CalcAroundHorz is rerun with it so that the largest overlap now equals the
                    // rectangle's size; rc2 is then rebuilt from the new values.
                    rate = 1 / rate;
                    ar1 = CalcAroundHorz(aspect, basesize, rate);
                    rc2.X = rc.X - ar1.WidthHeight.Left + ar1.Wrap.Left;
                    rc2.Y = rc.Y - ar1.WidthHeight.Top + ar1.Wrap.Top;
                    rc2.Width = rc.Right + ar1.WidthHeight.Right - ar1.Wrap.Right - rc2.X;
                    rc2.Height = rc.Bottom + ar1.WidthHeight.Bottom - ar1.Wrap.Bottom - rc2.Y;
                }
            }
            else {
                // 上端・下端に固定されている場合はaspectを有効にする
                if (FrameEdge == EdgeParam.Top) {
                    // A top-edge frame grows rc2 downward, keeping Y, until it is as tall as the
                    // strip.
                    if (rc2.Height < ar1.WidthHeight.Top) {
                        rc2.Height = ar1.WidthHeight.Top;
                    }
                }
                else {
                    if (rc2.Height < ar1.WidthHeight.Bottom) {
                        // A bottom-edge frame grows upward instead, so its lower edge stays where
                        // it was.
                        rc2.Y -= ar1.WidthHeight.Bottom - rc2.Height;
                        rc2.Height = ar1.WidthHeight.Bottom;
                    }
                }
                double leftofs = 0;
                double rightofs = 0;
                // If the right end alone is wider than rc2, the shortfall is added on the left,
                // and the reverse for the left end; for example, an rc2.Width of 100 with a right
                // end 140 wide gives leftofs 40.
                leftofs = Math.Max(leftofs, ar1.WidthHeight.Right - rc2.Width);     // 右用意された幅が左の幅以下ならば左幅を優先する
                rightofs = Math.Max(rightofs, ar1.WidthHeight.Left - rc2.Width);    // 左用意された幅が右の幅以下ならば右幅を優先する

                rc2.X -= leftofs;
                rc2.Width += leftofs + rightofs;
                // The added margins go to the private DoRender as offsets normalized to the
                // widened rc2, so the ends are inset from the texture edges by that much.
                ofs.Left = leftofs / rc2.Width;
                ofs.Right = rightofs / rc2.Width;
            }
            // 必要な比率を算出する

            var rendersize = rendertarget.GetRenderingSize(rc2, mat);
            // The pixel size that rc2 covers on the target is passed through
            // SizeCalculator.AdjustSize with 2048 before it sizes the offscreen texture; below 2
            // pixels on either side nothing is drawn.
            rendersize = SizeCalculator.AdjustSize(rendersize, 2048);
            if (rendersize.Width < 2 || rendersize.Height < 2) {
                return;
            }

            var uitex = new DesignTexture();
            var work = new CD2DRenderTarget();
            var rate2 = new Thickness();
            // Reaches as fractions of rc2, the unit square the private DoRender draws in.
            rate2.Top = ar1.WidthHeight.Top / rc2.Height;
            rate2.Bottom = ar1.WidthHeight.Bottom / rc2.Height;
            rate2.Left = ar1.WidthHeight.Left / rc2.Width;
            rate2.Right = ar1.WidthHeight.Right / rc2.Width;
            try {
                // The texture is cleared to transparent and flushed before the frame is drawn into
                // it; both the texture and its render target are disposed in finally even if
                // drawing throws.
                uitex.CreateTexture(D3DTextureType.RenderTarget, (int)rendersize.Width, (int)rendersize.Height);
                work.CreateRenderTarget(uitex);
                work.ClearScreen(_clearcolor);
                work.FlushRenderTarget();
                DoRender(uitex, rate2, ofs, FrameType);
                // Builds the matrix that takes the unit square onto rc2 and then through the
                // caller's matrix, so the texture lands where the frame belongs.
                var mat2 = new DesignMatrix4x4();
                MatrixCalculator.MatrixScaling(mat2, rc2.Width, rc2.Height, 1);
                MatrixCalculator.MatrixTranslation(mat2, rc2.Left, rc2.Top, 0);
                MatrixCalculator.Mul(mat2, mat);
                rendertarget.DrawTexture(uitex, mat2, false);
            }
            finally {
                uitex.Dispose();
                work.Dispose();
            }
        }
        /// <summary>
        /// Draws the nine-slice frame around rc. It picks which axis drives corner size, derives
        /// both corner sizes in basesize units, and trims the inward overlaps when they would
        /// exceed rc. It then grows rc outward into rcSelf, renders into an offscreen texture
        /// covering rcSelf, and draws that through mat. A negative spacing marks the axis that does
        /// not drive; if both are negative, the width drives with no spacing.
        /// </summary>
        private void DoRenderNormal(CD2DRenderTarget rendertarget, Rect rc,
                     DesignMatrix4x4 mat, double aspect, double heightspace, double widthspace, Size basesize)
        {
            if (widthspace < 0 && heightspace < 0) {
                widthspace = 0;
            }
            if (widthspace >= 0) {
                // If width-driven corners would overlap more than basesize's height, the height
                // drives instead, with zero spacing.
                if (!CheckWidth(1 - widthspace, basesize, aspect)) {
                    widthspace = -1;
                    heightspace = 0;
                }
            }
            else {
                // Likewise, if height-driven corners would overlap more than basesize's width, the
                // width drives instead, with zero spacing.
                if (!CheckHeight(1 - heightspace, basesize, aspect)) {
                    heightspace = -1;
                    widthspace = 0;
                }
            }
            double height = 0, width = 0;

            if (widthspace >= 0) {
                double tmp = CellWidth[(int)FramePos.TopLeft] * FrameWrap.Left +
                             CellWidth[(int)FramePos.TopRight] * FrameWrap.Right;
                if (tmp <= 0) {
                    tmp = 0.05;
                }
                // The left corner is sized so the wrapped parts of both corners take (1 -
                // widthspace) of basesize.Width. With 40 px corners, wraps of 0.5 and widthspace
                // 0.8, tmp is 40 * 0.2 / 40 = 0.2, so a base 1000 wide gives width 200 and 100 +
                // 100 of overlap.
                tmp = CellWidth[(int)FramePos.TopLeft] * (1 - widthspace) / tmp;
                width = basesize.Width * tmp;
                // aspectは幅計算基準
                height = width * aspect * CellHeight[(int)FramePos.TopLeft] / CellWidth[(int)FramePos.TopLeft];
            }
            else {
                double tmp = CellHeight[(int)FramePos.TopLeft] * FrameWrap.Top +
                             CellHeight[(int)FramePos.TopRight] * FrameWrap.Bottom;
                if (tmp <= 0) {
                    tmp = 0.05;
                }
                tmp = CellHeight[(int)FramePos.TopLeft] * (1 - heightspace) / tmp;
                height = basesize.Height * tmp;
                // aspectは幅計算基準
                width = height / aspect * (CellWidth[(int)FramePos.TopLeft] / CellHeight[(int)FramePos.TopLeft]);
            }
            // The right and bottom corners follow from the left and top ones by pixel ratio.
            var width2 = width * CellWidth[(int)FramePos.TopRight] / CellWidth[(int)FramePos.TopLeft];
            var height2 = height * CellHeight[(int)FramePos.TopRight] / CellHeight[(int)FramePos.TopLeft];

            // The portion of each corner that overlaps rc.
            var ofstop = height * FrameWrap.Top;
            var ofstop2 = height2 * FrameWrap.Bottom;
            var ofsleft = width * FrameWrap.Left;
            var ofsleft2 = width2 * FrameWrap.Right;
            if (ofstop + ofstop2 > rc.Height || ofsleft + ofsleft2 > rc.Width) {
                // 補正しないとはみ出てしまう場合は補正する
                if (ofstop + ofstop2 > rc.Height) {
                    // Each side gives up half the excess; overlaps of 120 and 80 in an rc 150 high
                    // become 95 and 55.
                    double tmp = (ofstop + ofstop2 - rc.Height) / 2.0;
                    ofstop -= tmp;
                    ofstop2 -= tmp;
                }
                if (ofsleft + ofsleft2 > rc.Width) {
                    double tmp = (ofsleft + ofsleft2 - rc.Width) / 2.0;
                    ofsleft -= tmp;
                    ofsleft2 -= tmp;
                }
            }
            var rcSelf = new Rect();
            // rcSelf is rc grown outward on each side by that corner's size minus its overlap.
            rcSelf.X = rc.X - width + ofsleft;
            rcSelf.Y = rc.Y - height + ofstop;
            rcSelf.Width = (rc.Right + width2 - ofsleft2) - rcSelf.X;
            rcSelf.Height = (rc.Bottom + height2 - ofstop2) - rcSelf.Y;
            var rendersize = rendertarget.GetRenderingSize(rcSelf, mat);
            // As in DoRenderHorzPart, the texture size is passed through AdjustSize with 2048, and
            // a result under 2 pixels draws nothing.
            rendersize = SizeCalculator.AdjustSize(rendersize, 2048);
            if (rendersize.Width < 2 || rendersize.Height < 2) {
                return;
            }

            var uitex = new DesignTexture();
            var work = new CD2DRenderTarget();

            // 全体の長さに対する0～1で見た時に画面サイズに対してどのくらい外側に出ているかを計算する必要がある
            var rate = new Thickness();
            // Corner sizes as fractions of rcSelf, the unit square the private DoRender works in;
            // for example, a top corner 200 high in an rcSelf 800 high gives 0.25.
            rate.Top = height / rcSelf.Height;
            rate.Bottom = height2 / rcSelf.Height;
            rate.Left = width / rcSelf.Width;
            rate.Right = width2 / rcSelf.Width;

            try {
                uitex.CreateTexture(D3DTextureType.RenderTarget, (int)rendersize.Width, (int)rendersize.Height);
                work.CreateRenderTarget(uitex);
                work.ClearScreen(_clearcolor);
                work.FlushRenderTarget();
                // No offset here, so the corners sit flush with the texture's edges.
                DoRender(uitex, rate, new Thickness(), FrameType);
                var mat2 = new DesignMatrix4x4();
                MatrixCalculator.MatrixScaling(mat2, rcSelf.Width, rcSelf.Height, 1);
                MatrixCalculator.MatrixTranslation(mat2, rcSelf.Left, rcSelf.Top, 0);
                MatrixCalculator.Mul(mat2, mat);
                rendertarget.DrawTexture(uitex, mat2, false);
            }
            finally {
                uitex.Dispose();
                work.Dispose();
            }
        }
        /// <summary>
        /// Draws the frame into dest in normalized 0 to 1 coordinates. thick gives each corner's
        /// size, offset moves the corners inward from the texture edges, and stretch picks how the
        /// edge strips between the corners fill their span. Corners are always stretched from slot
        /// 0 through SourceSplit; edges come from slots 1 to 4.
        /// </summary>
        private void DoRender(DesignTexture dest, Thickness thick, Thickness offset, FrameStretch stretch)
        {
            Rect rcDest = new Rect();

            /////////////////////////////////////////////////////
            // 常に引き伸ばす種別
            rcDest.X = offset.Left;
            // rcDest is reused: each blit changes only the fields that differ from the previous
            // corner, so the order top-left, bottom-left, bottom-right, top-right must be kept.
            rcDest.Width = thick.Left;
            rcDest.Y = offset.Top;
            rcDest.Height = thick.Top;
            TextureBlt(FrameImage[0], dest, SourceSplit[(int)FramePos.TopLeft], rcDest);
            rcDest.Y = 1 - thick.Bottom - offset.Bottom;
            rcDest.Height = thick.Bottom;
            TextureBlt(FrameImage[0], dest, SourceSplit[(int)FramePos.BottomLeft], rcDest);
            rcDest.X = 1 - thick.Right - offset.Right;
            rcDest.Width = thick.Right;
            TextureBlt(FrameImage[0], dest, SourceSplit[(int)FramePos.BottomRight], rcDest);
            rcDest.Y = offset.Top;
            rcDest.Height = thick.Top;
            TextureBlt(FrameImage[0], dest, SourceSplit[(int)FramePos.TopRight], rcDest);

            // Inner boundaries of the corners, measured from each edge.
            var rate = new Thickness(thick.Left + offset.Left,
                                      thick.Top + offset.Top,
                                      thick.Right + offset.Right,
                                      thick.Bottom + offset.Bottom);

            // An edge strip is drawn only where the corners leave a gap and the middle cell has
            // size; a top-edge part frame has a middle row height of 0, so no side strips are
            // drawn for it.
            bool isHorizonWrap = (rate.Left + rate.Right < 1) && CellWidth[(int)FramePos.Top] > 0;
            bool isVerticalWrap = (rate.Top + rate.Bottom < 1) && CellHeight[(int)FramePos.Top] > 0;
            if (stretch == FrameStretch.MirrorTile) {
                var rcSrcBase = new Rect(0, 0, 1, 1);
                if (isHorizonWrap) {
                    rcDest.X = rate.Left;
                    rcDest.Width = 1 - (rate.Left + rate.Right);
                    rcDest.Y = offset.Top;
                    rcDest.Height = thick.Top;
                    // Screen width of one strip repeat: the corner's displayed width scaled by the
                    // middle cell's pixel width over the corner's.
                    var ccw1 = (thick.Left * CellWidth[(int)FramePos.Top]) / CellWidth[(int)FramePos.TopLeft];
                    int ccw1d = (int)(rcDest.Width / (ccw1 * 2));
                    // The repeat count is forced odd: a 0.5 span with 0.1 repeats gives (int)(0.5
                    // / 0.2) = 2, then 5. The source rectangle spans that many texture widths for
                    // the mirror blit.
                    ccw1d = ccw1d * 2 + 1;
                    rcSrcBase.Width *= ccw1d;
                    TextureBltMirror(FrameImage[(int)EdgePos.Top], dest, rcSrcBase, rcDest);
                    rcDest.Y = 1 - thick.Bottom - offset.Bottom;
                    rcDest.Height = thick.Bottom;
                    TextureBltMirror(FrameImage[(int)EdgePos.Bottom], dest, rcSrcBase, rcDest);
                }
                if (isVerticalWrap) {
                    rcDest.X = offset.Left;
                    rcDest.Width = thick.Left;
                    rcDest.Y = rate.Top;
                    rcDest.Height = 1 - (rate.Top + rate.Bottom);
                    // Along the sides the repeat length is measured from the top corner's height.
                    var ech1 = (thick.Top * CellHeight[(int)FramePos.Top]) / CellHeight[(int)FramePos.TopLeft];
                    int ech1d = (int)(rcDest.Height / (ech1 * 2));
                    ech1d = ech1d * 2 + 1;
                    // Resets the width, which the horizontal branch may have multiplied, before
                    // scaling the height.
                    rcSrcBase.Width = 1;
                    rcSrcBase.Height *= ech1d;
                    TextureBltMirror(FrameImage[(int)EdgePos.Left], dest, rcSrcBase, rcDest);
                    rcDest.X = 1 - thick.Right - offset.Right;
                    rcDest.Width = thick.Right;
                    TextureBltMirror(FrameImage[(int)EdgePos.Right], dest, rcSrcBase, rcDest);
                }
            }
            else if (stretch == FrameStretch.Tile) {
                // 左右と上下左右を繰り返して表示
                var rcSrcBase = new Rect(0, 0, 1, 1);
                if (isHorizonWrap) {
                    rcDest.X = rate.Left;
                    rcDest.Width = 1 - (rate.Left + rate.Right);
                    rcDest.Y = offset.Top;
                    rcDest.Height = thick.Top;
                    var ccw1 = thick.Left * CellWidth[(int)FramePos.Top] / CellWidth[(int)FramePos.TopLeft];
                    // Half a texel of the strip texture, whose width in pixels is CellWidth[Top];
                    // for a 50 px strip this is 1 / (50 * 2) = 0.01.
                    var ccw2 = (1.0 / (CellWidth[(int)FramePos.Top] * 2));
                    // The number of whole repeats that fit, at least one; the span is then filled
                    // by exactly that many, each slightly stretched, so 0.5 over 0.12 gives 4.
                    int ccw1d = (int)(rcDest.Width / ccw1);
                    if (ccw1d <= 0) {
                        ccw1d = 1;  // 最低でも1個表示
                    }
                    // The sampled range starts half a texel in and is one texel shorter than ccw1d
                    // full widths, so it stays half a texel inside each end.
                    rcSrcBase.X = (ccw2);
                    rcSrcBase.Width = (ccw1d - ccw2 * 2);
                    TextureBltWrapHorz(FrameImage[(int)EdgePos.Top], dest, rcSrcBase, rcDest);
                    rcDest.Y = 1 - thick.Bottom - offset.Bottom;
                    rcDest.Height = thick.Bottom;
                    TextureBltWrapHorz(FrameImage[(int)EdgePos.Bottom], dest, rcSrcBase, rcDest);
                }
                if (isVerticalWrap) {
                    rcDest.X = offset.Left;
                    rcDest.Width = thick.Left;
                    rcDest.Y = rate.Top;
                    rcDest.Height = 1 - (rate.Top + rate.Bottom);
                    var ech1 = thick.Top * CellHeight[(int)FramePos.Top] / CellHeight[(int)FramePos.TopLeft];
                    var ech2 = (1.0 / (CellHeight[(int)FramePos.Top] * 2));
                    int ech1d = (int)(rcDest.Height / ech1);
                    if (ech1d <= 0) {
                        ech1d = 1;
                    }
                    // Resets the X and Width left by the horizontal branch.
                    rcSrcBase.X = 0;
                    rcSrcBase.Width = 1;
                    rcSrcBase.Y = (ech2);
                    rcSrcBase.Height = (ech1d - ech2 * 2);
                    TextureBltWrapVert(FrameImage[(int)EdgePos.Left], dest, rcSrcBase, rcDest);
                    rcDest.X = 1 - thick.Right - offset.Right;
                    rcDest.Width = thick.Right;
                    TextureBltWrapVert(FrameImage[(int)EdgePos.Right], dest, rcSrcBase, rcDest);
                }
            }
            else {
                // Any other stretch value draws each strip once, stretched across its span.
                var rcSrcBase = new Rect(0, 0, 1, 1);
                if (isHorizonWrap) {
                    rcDest.X = rate.Left;
                    rcDest.Width = 1 - (rate.Left + rate.Right);
                    rcDest.Y = offset.Top;
                    rcDest.Height = thick.Top;
                    TextureBlt(FrameImage[(int)EdgePos.Top], dest, rcSrcBase, rcDest);
                    rcDest.Y = 1 - thick.Bottom - offset.Bottom;
                    rcDest.Height = thick.Bottom;
                    TextureBlt(FrameImage[(int)EdgePos.Bottom], dest, rcSrcBase, rcDest);
                }
                if (isVerticalWrap) {
                    rcDest.X = offset.Left;
                    rcDest.Width = thick.Left;
                    rcDest.Y = rate.Top;
                    rcDest.Height = 1 - (rate.Top + rate.Bottom);
                    TextureBlt(FrameImage[(int)EdgePos.Left], dest, rcSrcBase, rcDest);
                    rcDest.X = 1 - thick.Right - offset.Right;
                    rcDest.Width = thick.Right;
                    TextureBlt(FrameImage[(int)EdgePos.Right], dest, rcSrcBase, rcDest);
                }
            }
        }
        /// <summary>
        /// Copies the rcSrc region of src into the rcDest area of dest, both in normalized units.
        /// It returns without drawing for a missing texture or an empty rectangle, which is how
        /// zero-sized cells and null edge slots are skipped.
        /// </summary>
        private void TextureBlt(DesignTexture src, DesignTexture dest, Rect rcSrc, Rect rcDest)
        {                                               // どちらかがNullの場合は無指定
            if (src == null || dest == null) {
                return;
            }
            if (rcSrc.Width <= 0 || rcSrc.Height <= 0) {    // Srcが不正値
                return;
            }
            if (rcDest.Width <= 0 || rcDest.Height <= 0) {  // Destが不正値
                return;
            }
            var pix = TextureBltPixelShader.Create();
            var sqpoly = new CD3DSquarePoly();
            PolyCalculator.SetPolyRect(sqpoly, rcDest);
            pix.TextureBlt(src, dest, rcSrc, sqpoly);
        }
        /// <summary>
        /// Same checks as TextureBlt but uses the shader's mirror blit, fed by the MirrorTile path
        /// with a source rectangle spanning several texture widths or heights.
        /// </summary>
        private void TextureBltMirror(DesignTexture src, DesignTexture dest, Rect rcSrc, Rect rcDest)
        {                                               // どちらかがNullの場合は無指定
            if (src == null || dest == null) {
                return;
            }
            if (rcSrc.Width <= 0 || rcSrc.Height <= 0) {    // Srcが不正値
                return;
            }
            if (rcDest.Width <= 0 || rcDest.Height <= 0) {  // Destが不正値
                return;
            }
            var pix = TextureBltPixelShader.Create();
            var sqpoly = new CD3DSquarePoly();
            PolyCalculator.SetPolyRect(sqpoly, rcDest);
            pix.TextureBltMirror(src, dest, rcSrc, sqpoly);
        }
        /// <summary>
        /// Same checks, using the shader's horizontal wrap blit, fed by the Tile path with a source
        /// range several units wide.
        /// </summary>
        private void TextureBltWrapHorz(DesignTexture src, DesignTexture dest, Rect rcSrc, Rect rcDest)
        {                                               // どちらかがNullの場合は無指定
            if (src == null || dest == null) {
                return;
            }
            if (rcSrc.Width <= 0 || rcSrc.Height <= 0) {    // Srcが不正値
                return;
            }
            if (rcDest.Width <= 0 || rcDest.Height <= 0) {  // Destが不正値
                return;
            }
            var pix = TextureBltPixelShader.Create();
            var sqpoly = new CD3DSquarePoly();
            PolyCalculator.SetPolyRect(sqpoly, rcDest);
            pix.TextureBltWrapHorz(src, dest, rcSrc, sqpoly);
        }
        /// <summary>
        /// Same checks, using the shader's vertical wrap blit, fed by the Tile path with a source
        /// range several units tall.
        /// </summary>
        private void TextureBltWrapVert(DesignTexture src, DesignTexture dest, Rect rcSrc, Rect rcDest)
        {                                               // どちらかがNullの場合は無指定
            if (src == null || dest == null) {
                return;
            }
            if (rcSrc.Width <= 0 || rcSrc.Height <= 0) {    // Srcが不正値
                return;
            }
            if (rcDest.Width <= 0 || rcDest.Height <= 0) {  // Destが不正値
                return;
            }
            var pix = TextureBltPixelShader.Create();
            var sqpoly = new CD3DSquarePoly();
            PolyCalculator.SetPolyRect(sqpoly, rcDest);
            pix.TextureBltWrapVert(src, dest, rcSrc, sqpoly);
        }

        /// <summary>
        /// Width調整可能ならTrue
        /// </summary>
        /// <returns></returns>
        private bool CheckWidthMask(double remain, Size sz, double aspect)
        {
            // Mask counterpart of CheckWidth, where the corners wrap fully. The left corner takes
            // its share of remain * sz.Width in proportion to the two corner widths, and the
            // combined corner height from the pixel ratios must fit in sz.Height. Example: with 40
            // px wide, 60 px tall corners, remain 1 and an 800 by 600 target, each corner is 400
            // wide and the combined height is 120 / 40 * 400 = 1200, so the result is false.
            double width;
            width = CellWidth[(int)FramePos.TopLeft] * remain /
                (CellWidth[(int)FramePos.TopLeft] + CellWidth[(int)FramePos.TopRight]);
            var wwidth = sz.Width * width;

            width = CellHeight[(int)FramePos.TopLeft] +
                     CellHeight[(int)FramePos.TopRight];

            width = width / CellHeight[(int)FramePos.TopLeft] *
                      (CellHeight[(int)FramePos.TopLeft] / CellWidth[(int)FramePos.TopLeft]) *
                      wwidth;

            return (width <= sz.Height);
        }
        private bool CheckHeightMask(double remain, Size sz, double aspect)
        {
            // Same test with the roles swapped: the top corner takes its share of remain *
            // sz.Height and the combined corner width must fit in sz.Width.
            double height;
            height = CellHeight[(int)FramePos.TopLeft] * remain /
                 (CellHeight[(int)FramePos.TopLeft] + CellHeight[(int)FramePos.TopRight]);
            var hheight = sz.Height * height;

            height = CellWidth[(int)FramePos.TopLeft] +
                     CellWidth[(int)FramePos.TopRight];

            height = height / CellWidth[(int)FramePos.TopLeft] *
                      (CellWidth[(int)FramePos.TopLeft] / CellHeight[(int)FramePos.TopLeft]) *
                      hheight;

            return (height <= sz.Width);
        }

        /// <summary>
        /// Draws the frame over the whole render target with the corners touching its edges, then
        /// fills the area inside the frame with black. All sizes are fractions of the target. The
        /// width drives corner size unless FrameSpacingHorz is negative or width-driven corners
        /// would not fit vertically.
        /// </summary>
        public void DoRenderMaskFrame(CD2DRenderTarget rendertarget)
        {
            if (FrameImage == null) {
                return;
            }
            var work = new DesignTexture();
            double wspace = FrameSpacingHorz;            // 幅で除外する長さ
            double hspace = FrameSpacingVert;            // 高さで除外する長さ
            if (wspace < 0 && hspace < 0) {
                wspace = 0;
            }
            try {
                var res = rendertarget.GetSize();
                // Width over height of the target, used to turn a width fraction into a height
                // fraction.
                var aspect = res.Width / res.Height;
                if (wspace >= 0) {
                    if (!CheckWidthMask(1 - wspace, res, aspect)) {
                        wspace = -1;
                        hspace = 0;
                    }
                }
                else {
                    if (!CheckHeightMask(1 - hspace, res, aspect)) {
                        hspace = -1;
                        wspace = 0;
                    }
                }

                double width = 0, height = 0;

                if (wspace >= 0) {
                    double tmp = CellWidth[(int)FramePos.TopLeft] + CellWidth[(int)FramePos.TopRight];
                    if (tmp <= 0) {
                        tmp = 0.05;
                    }
                    // The left corner's fraction of the target width; for example, corners of 40
                    // and 40 px with spacing 0.2 give 40 * 0.8 / 80 = 0.4.
                    tmp = CellWidth[(int)FramePos.TopLeft] * (1 - wspace) / tmp;
                    width = tmp;
                    // A height fraction with the same pixel shape: for an 800 by 600 target and 60
                    // px tall corners, 0.4 * (800 / 600) * 60 / 40 = 0.8.
                    height = width * aspect * CellHeight[(int)FramePos.TopLeft] / CellWidth[(int)FramePos.TopLeft];
                }
                else {
                    double tmp = CellHeight[(int)FramePos.TopLeft] + CellHeight[(int)FramePos.TopRight];
                    if (tmp <= 0) {
                        tmp = 0.05;
                    }
                    tmp = CellHeight[(int)FramePos.TopLeft] * (1 - hspace) / tmp;
                    height = tmp;
                    // aspectは幅計算基準
                    width = height / aspect * (CellWidth[(int)FramePos.TopLeft] / CellHeight[(int)FramePos.TopLeft]);
                }

                // Init stores the right column width as SourceWidth minus the other two, so this
                // is the right corner's fraction, scaled by its pixel width relative to the left
                // one; the next line does the same for the bottom.
                var widthoffset = width * (SourceWidth - (CellWidth[(int)FramePos.TopLeft] + CellWidth[(int)FramePos.Top])) / CellWidth[(int)FramePos.TopLeft];
                var heightoffset = height * (SourceHeight - (CellHeight[(int)FramePos.TopLeft] + CellHeight[(int)FramePos.Top])) / CellHeight[(int)FramePos.TopLeft];

                var offset = new Thickness();
                // Wraps the render target's own texture so the frame is drawn straight into it;
                // the wrapper is disposed in finally.
                work.Attach(D3DTextureType.RenderTarget, rendertarget.TargetTexture);
                if (heightoffset + height > _maskMaxRate || widthoffset + width > _maskMaxRate) {
                    // 全体的に0からの位置で1を越えている部分があるならば調整
                    var mag = heightoffset + height;
                    mag = Math.Max(mag, widthoffset + width);
                    // All four sizes are divided by one factor so the larger sum becomes exactly
                    // _maskMaxRate; sums of 1.2 give mag 1.2 / 0.95 ≈ 1.26, and each 0.6 corner
                    // shrinks to 0.475.
                    mag = mag / _maskMaxRate;
                    height = height / mag;
                    heightoffset = heightoffset / mag;
                    width = width / mag;
                    widthoffset = widthoffset / mag;
                }
                // The corner sizes go to the private DoRender as thick, with no offset, so the
                // corners sit at the target's edges.
                offset.Top = height;
                offset.Bottom = heightoffset;
                offset.Left = width;
                offset.Right = widthoffset;
                DoRender(work, offset, new Thickness(), FrameType);

                if (offset.Left + offset.Right < 1 && offset.Bottom + offset.Top < 1) {
                    // The inner opening is grown by 0.01 on each side, so the black fill overlaps
                    // the frame's inner edge slightly and no gap is left between them.
                    var rc = new Rect(offset.Left - 0.01, offset.Top - 0.01, 1 - (offset.Right + offset.Left) + 0.02,
                        1 - (offset.Bottom + offset.Top) + 0.02);
                    rendertarget.FillRect(DesignColor.Black, rc, DesignMatrix4x4.Normalize);
                    rendertarget.FlushRenderTarget();
                }
            }
            finally {
                if (work != null) {
                    work.Dispose();
                }
            }
        }
        /// <summary>
        /// 画像管理者を使わずに直接生成する場合はこれで初期化
        /// </summary>
        /// <param name="param"></param>
        public void Init(ImageFrame param)
        {
            // Sets up a nine-slice frame. Release runs first, so earlier textures are disposed
            // even if a check below throws. Names starting with '*' are used as given, and others
            // go through PathSupport.GetFullPath. Slot 0 gets the loaded image, and slots 1 to 4
            // get pixel-exact copies of the four middle edge cells.
            Release();
            _myframetype = FrameRenderType.Normal;
            if (string.IsNullOrEmpty(param.Source)) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "FrameImage Source is StringEmpty", GetType());
            }
            if (param.Source[0] == '*') {
                Source = param.Source; // 特別な名前のソースでは生で扱う
            }
            else {
                Source = PathSupport.GetFullPath(param.Source);
            }
            FrameType = param.FrameType;
            FrameWrap = param.FrameWrap;
            var cellwidth = param.CellWidth;
            var cellheight = param.CellHeight;
            FrameSpacingHorz = param.FrameSpacingHorz;
            FrameSpacingVert = param.FrameSpacingVert;

            if (cellwidth == null || cellheight == null) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "Failed to Init FrameImage CellArray", GetType());
            }
            // Exactly two entries each are needed: the first corner and the middle; the third is
            // derived from the image size.
            if (cellwidth.Length != 2 || cellheight.Length != 2) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "Failed to Init FrameImage CellArray is not count 2", GetType());
            }
            var tex = ImageStocker.GetTextureRealSize(Source);
            if (tex == null) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "File Not Found " + param.Source, GetType());
            }
            var size = tex.GetSize();
            SourceWidth = size.Width;
            SourceHeight = size.Height;    // ピクセル数として保存しておく
            // Checked before CreateSourceSplit divides by SourceWidth and SourceHeight.
            if (SourceWidth == 0 || SourceHeight == 0) {
                throw new PhotoMovieException(BasicErrorCode.VideoSourceWrong, "Failed to CreateTexture" + param.Source, GetType());
            }

            CellWidth = new double[3];
            CellHeight = new double[3];

            CellWidth[(int)FramePos.TopLeft] = cellwidth[(int)FramePos.TopLeft];
            CellWidth[(int)FramePos.Top] = cellwidth[(int)FramePos.Top];
            // The far column is the remainder; a 100 px wide image with cells of 20 and 60 gives
            // 20, and cells adding up past the width give a negative value, which
            // CreateSourceSplit rejects.
            CellWidth[(int)FramePos.TopRight] = (SourceWidth) - (cellwidth[(int)FramePos.TopLeft] + cellwidth[(int)FramePos.Top]);

            CellHeight[(int)FramePos.TopLeft] = cellheight[(int)FramePos.TopLeft];
            CellHeight[(int)FramePos.Top] = cellheight[(int)FramePos.Top];
            CellHeight[(int)FramePos.TopRight] = (SourceHeight) - (cellheight[(int)FramePos.TopLeft] + cellheight[(int)FramePos.Top]);

            // Must follow the cell setup above and come before the strip copies, which read
            // SourceSplit.
            CreateSourceSplit();

            FrameImage[(int)EdgePos.Source] = tex;
            var pix = TextureBltPixelShader.Create();
            var sqpoly = new CD3DSquarePoly();
            // sqpoly is normalized once and reused, so each copy fills its whole target texture.
            sqpoly.Normalize();

            // Pixel sizes of the right column and bottom row, used for the right and bottom
            // strips.
            int cw = (int)CellWidth[(int)FramePos.TopRight];
            int ch = (int)CellHeight[(int)FramePos.TopRight];
            for (int i = (int)EdgePos.Top; i <= (int)EdgePos.Right; ++i) {
                DesignTexture work = null;
                switch (i) {
                    case (int)EdgePos.Top:
                        // Each strip texture is the middle cell of its edge at pixel size: the top
                        // strip is middle width by top-row height, the left strip is left-column
                        // width by middle height, and so on. A strip whose cell has no size stays
                        // null.
                        if (CellWidth[(int)FramePos.Top] > 0 && CellHeight[(int)FramePos.TopLeft] > 0) {
                            work = new DesignTexture();
                            work.CreateTexture(D3DTextureType.RenderTarget, (int)CellWidth[(int)FramePos.Top], (int)CellHeight[(int)FramePos.TopLeft]);
                            pix.TextureCopy(tex, work, SourceSplit[(int)FramePos.Top], sqpoly);
                        }
                        break;
                    case (int)EdgePos.Bottom:
                        if (CellWidth[(int)FramePos.Top] > 0 && ch > 0) {
                            work = new DesignTexture();
                            work.CreateTexture(D3DTextureType.RenderTarget, (int)CellWidth[(int)FramePos.Top], ch);
                            pix.TextureCopy(tex, work, SourceSplit[(int)FramePos.Bottom], sqpoly);
                        }
                        break;
                    case (int)EdgePos.Left:
                        if (CellWidth[(int)FramePos.TopLeft] > 0 && CellHeight[(int)FramePos.Top] > 0) {
                            work = new DesignTexture();
                            work.CreateTexture(D3DTextureType.RenderTarget, (int)CellWidth[(int)FramePos.TopLeft], (int)CellHeight[(int)FramePos.Top]);
                            pix.TextureCopy(tex, work, SourceSplit[(int)FramePos.Left], sqpoly);
                        }
                        break;
                    case (int)EdgePos.Right:
                        if (cw > 0 && CellHeight[(int)FramePos.Top] > 0) {
                            work = new DesignTexture();
                            work.CreateTexture(D3DTextureType.RenderTarget, cw, (int)CellHeight[(int)FramePos.Top]);
                            pix.TextureCopy(tex, work, SourceSplit[(int)FramePos.Right], sqpoly);
                        }
                        break;
                }
                FrameImage[i] = work;
            }
        }


        /// <summary>
        /// 元をたどっていって文字列を組み立てるためにカラならTrueを返す
        /// </summary>
        /// <returns></returns>
        public static bool IsValid(string paramname)
        {
            // An empty name counts as valid; otherwise the name is valid when
            // ObjectCreator.GetStockObject finds an object under it.
            if (string.IsNullOrEmpty(paramname)) {
                return true;
            }
            return ObjectCreator.GetStockObject(paramname, null) != null;
        }
        /// <summary>
        /// ViewModel作成で取得するべきリソースを登録する
        /// </summary>
        /// <param name="checklist"></param>
        public void ResourceCheck(List<string> checklist)
        {
        }

        /// <summary>
        /// 名称をキーにして挿絵を読み込む(画像Stocker、GetTextureSizeで管理されているのでviewmodelがなくても平気)
        /// </summary>
        /// <param name="paramname"></param>
        public void Init(string paramname)
        {
            // An empty name returns without touching the current state. An ImageFrame goes to
            // Init(ImageFrame), and an ImagePartFrame is wrapped in a view model from its
            // TargetViewModel and goes through Init(IBasicViewModel); anything else throws. Every
            // exception, including that one, is rethrown as a PhotoMovieException with
            // VideoSourceWrong and the original as the inner exception.
            if (string.IsNullOrEmpty(paramname)) {
                return;
            }
            try {
                var newframe = ObjectCreator.GetStockObject(paramname, null);
                if (newframe is ImageFrame) {
                    Init(newframe as ImageFrame);
                }
                else if (newframe is ImagePartFrame) {
                    var tmp = ObjectCreator.CreateViewModel(newframe.TargetViewModel, null);
                    tmp.Attach(newframe);
                    Init(tmp);
                }
                else {
                    throw new PhotoMovieException(BasicErrorCode.ObjectUnknown, "FrameImageSet::Init()/" + paramname, GetType());
                }

            }
            catch (Exception ex) {
                throw new PhotoMovieException(BasicErrorCode.VideoSourceWrong, ("Failed to Init FrameImage " + paramname), GetType(), ex);
            }
        }

        public void Init(IBasicViewModel param)
        {
            // Accepts only ImagePartFrameViewModel; any other view model type throws with
            // ParamNotFound.
            if (param is ImagePartFrameViewModel) {
                Init(param as ImagePartFrameViewModel);
            }
            else {
                throw new PhotoMovieException(BasicErrorCode.ParamNotFound, "(ImagePartFrameViewModel):" + param.GetType(), GetType());
            }
        }

        /// <summary>
        /// Sets up a three-part frame along one edge: Top and Bottom pick Horz3Part, and any other
        /// edge picks Vert3Part. The two cell sizes run along that edge with the third as the
        /// remainder. Across the edge, the whole image height or width goes into the row or column
        /// on the frame's side and the other two get 0. Only the strip for that edge is built.
        /// </summary>
        public void Init(ImagePartFrameViewModel param)
        {
            FrameEdge = param.FrameEdge;
            _myframetype = (FrameEdge == EdgeParam.Top || FrameEdge == EdgeParam.Bottom) ? FrameRenderType.Horz3Part : FrameRenderType.Vert3Part;

            Release();  // 一度開放
            if (string.IsNullOrEmpty(param.Source)) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "FrameImage Source is StringEmpty", GetType());
            }
            if (param.Source[0] == '*') {
                Source = param.Source; // 特別な名前のソースでは生で扱う
            }
            else {
                Source = PathSupport.GetFullPath(param.Source);
            }
            FrameType = param.FrameType;
            FrameWrap = param.FrameWrap;
            FrameSpacing = param.FrameSpacing;
            Offset = param.Offset;
            SizeCap = param.SizeCap;
            AutoFit = param.AutoFit;
            var cellsize = param.CellSize;

            if (cellsize == null || cellsize.Length != 2) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "Failed to Init FrameImage CellSize", GetType());
            }
            var tex = ImageStocker.GetTextureRealSize(Source);  // サイズ値だけに国だわりたいので生の値を返す
            if (tex == null) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "File Not Found " + param.Source, GetType());
            }
            var size = tex.GetSize();
            SourceWidth = size.Width;
            SourceHeight = size.Height;    // ピクセル数として保存しておく
            if (SourceWidth == 0 || SourceHeight == 0) {
                throw new PhotoMovieException(BasicErrorCode.VideoSourceWrong, "Failed to CreateTexture" + param.Source, GetType());
            }

            CellWidth = new double[3];
            CellHeight = new double[3];

            if (_myframetype == FrameRenderType.Horz3Part) {
                CellWidth[(int)FramePos.TopLeft] = cellsize[(int)FramePos.TopLeft];      // セルサイズはピクセル数として保存しておく
                CellWidth[(int)FramePos.Top] = cellsize[(int)FramePos.Top];
                CellWidth[(int)FramePos.TopRight] = (SourceWidth) - (cellsize[(int)FramePos.TopLeft] + cellsize[(int)FramePos.Top]);

                if (FrameEdge == EdgeParam.Top) {
                    // For a top edge the full image height sits in the first row, so the corner
                    // cells are whole-height; a 300 by 50 image with cells of 60 and 180 yields
                    // columns 60, 180, 60 and rows 50, 0, 0.
                    CellHeight[(int)FramePos.TopLeft] = SourceHeight;
                    CellHeight[(int)FramePos.Top] = CellHeight[(int)FramePos.TopRight] = 0;
                }
                else {
                    CellHeight[(int)FramePos.TopRight] = SourceHeight;
                    CellHeight[(int)FramePos.TopLeft] = CellHeight[(int)FramePos.Top] = 0;
                }
            }
            else {
                CellHeight[(int)FramePos.TopLeft] = cellsize[(int)FramePos.TopLeft];    // セルサイズはピクセル数として保存しておく
                CellHeight[(int)FramePos.Top] = cellsize[(int)FramePos.Top];
                CellHeight[(int)FramePos.TopRight] = (SourceHeight) - (cellsize[(int)FramePos.TopLeft] + cellsize[(int)FramePos.Top]);

                if (FrameEdge == EdgeParam.Left) {
                    CellWidth[(int)FramePos.TopLeft] = SourceWidth;
                    CellWidth[(int)FramePos.Top] = CellWidth[(int)FramePos.TopRight] = 0;
                }
                else {
                    CellWidth[(int)FramePos.TopRight] = SourceWidth;
                    CellWidth[(int)FramePos.TopLeft] = CellWidth[(int)FramePos.Top] = 0;
                }
            }
            CreateSourceSplit();

            FrameImage[(int)EdgePos.Source] = tex;
            var pix = TextureBltPixelShader.Create();
            var sqpoly = new CD3DSquarePoly();
            sqpoly.Normalize();

            DesignTexture work = null;
            if (_myframetype == FrameRenderType.Horz3Part) {
                if (CellWidth[(int)FramePos.Top] > 0) {
                    work = new DesignTexture();
                    // The strip is the middle width by the full image height, copied from the
                    // middle cell on the frame's side.
                    work.CreateTexture(D3DTextureType.RenderTarget, (int)CellWidth[(int)FramePos.Top], (int)SourceHeight);  // Height100%固定
                    var fpos = (FrameEdge == EdgeParam.Top) ? FramePos.Top : FramePos.Bottom;
                    pix.TextureCopy(tex, work, SourceSplit[(int)fpos], sqpoly);
                }
                // Stored in the slot for the frame's edge; the opposite slot stays null, so the
                // private DoRender draws nothing there.
                if (FrameEdge == EdgeParam.Top) {
                    FrameImage[(int)EdgePos.Top] = work;
                }
                else {
                    FrameImage[(int)EdgePos.Bottom] = work;
                }
            }
            else {
                if (CellHeight[(int)FramePos.Top] > 0) {
                    work = new DesignTexture();
                    work.CreateTexture(D3DTextureType.RenderTarget, (int)SourceWidth, (int)CellHeight[(int)FramePos.Top]); // Width100%固定
                    var fpos = (FrameEdge == EdgeParam.Left) ? FramePos.Left : FramePos.Right;
                    pix.TextureCopy(tex, work, SourceSplit[(int)fpos], sqpoly);
                }
                if (FrameEdge == EdgeParam.Left) {
                    FrameImage[(int)EdgePos.Left] = work;
                }
                else {
                    FrameImage[(int)EdgePos.Right] = work;
                }
            }
        }

        /// <summary>
        /// Disposes any textures held and always leaves a fresh, all-null five-slot FrameImage,
        /// unlike Dispose, which leaves it null.
        /// </summary>
        private void Release()
        {
            if (FrameImage != null) {
                foreach (var t in FrameImage) {
                    if (t != null) {
                        t.Dispose();
                    }
                }
            }
            FrameImage = new DesignTexture[(int)EdgePos.Right + 1];
        }

        /// <summary>
        /// セル幅・高さから元画像の9分割領域(0～1)を作成する
        /// </summary>
        private void CreateSourceSplit()
        {
            // Converts the pixel cell sizes into normalized column and row spans and fills
            // SourceSplit in FramePos order, at index row * 3 + column. For example, a width of
            // 100 with cells of 20 and 60 gives spans of 0.2, 0.6 and 0.2 starting at 0, 0.2 and
            // 0.8. A negative span, from cells larger than the image, throws.
            var wrate = new double[3];
            var hrate = new double[3];
            wrate[0] = CellWidth[(int)FramePos.TopLeft] / SourceWidth;
            wrate[1] = CellWidth[(int)FramePos.Top] / SourceWidth;
            wrate[2] = (SourceWidth - CellWidth[(int)FramePos.TopLeft] - CellWidth[(int)FramePos.Top]) / SourceWidth;
            hrate[0] = CellHeight[(int)FramePos.TopLeft] / SourceHeight;
            hrate[1] = CellHeight[(int)FramePos.Top] / SourceHeight;
            hrate[2] = (SourceHeight - CellHeight[(int)FramePos.TopLeft] - CellHeight[(int)FramePos.Top]) / SourceHeight;
            if (wrate[0] < 0 || wrate[1] < 0 || wrate[2] < 0) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "CreateSourceSplit()/CellWidth is Illegal Pattern", GetType());
            }
            if (hrate[0] < 0 || hrate[1] < 0 || hrate[2] < 0) {
                throw new ResourceException(BasicErrorCode.VideoSourceWrong, "CreateSourceSplit()/CellHeight is Illegal Pattern", GetType());
            }
            var xpos = new double[] { 0, wrate[0], wrate[0] + wrate[1] };
            var ypos = new double[] { 0, hrate[0], hrate[0] + hrate[1] };
            for (int row = 0; row < 3; ++row) {
                for (int col = 0; col < 3; ++col) {
                    int idx = row * 3 + col;
                    _sourcesplit[idx].X = xpos[col];
                    _sourcesplit[idx].Width = wrate[col];
                    _sourcesplit[idx].Y = ypos[row];
                    _sourcesplit[idx].Height = hrate[row];
                }
            }
        }

        /// <summary>
        /// The image name as loaded: raw for names starting with '*', otherwise the full path.
        /// </summary>
        public string Source
        {
            get;
            private set;
        }
        /// <summary>
        /// Pixel size of the loaded image; Init throws rather than keep 0 here.
        /// </summary>
        public double SourceWidth
        {
            get;
            private set;
        }
        public double SourceHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Three pixel widths: left, middle and right column, indexed with FramePos.TopLeft, Top
        /// and TopRight as 0, 1 and 2; Init derives the third from SourceWidth.
        /// </summary>
        public double[] CellWidth
        {
            get;
            private set;
        }
        /// <summary>
        /// Three pixel heights: top, middle and bottom row, indexed like CellWidth; Init derives
        /// the third from SourceHeight.
        /// </summary>
        public double[] CellHeight
        {
            get;
            private set;
        }

        public FrameStretch FrameType
        {
            get;
            private set;
        }
        /// <summary>
        /// The fraction of each corner, per side, that overlaps inward onto the framed rectangle; 0
        /// leaves a corner fully outside it and 1 puts it fully inside.
        /// </summary>
        public Thickness FrameWrap
        {
            get;
            private set;
        }
        /// <summary>
        /// The edge a part frame is fixed to; set only by Init(ImagePartFrameViewModel).
        /// </summary>
        public EdgeParam FrameEdge
        {
            get;
            private set;
        }
        /// <summary>
        /// Part-frame spacing: the share of basesize.Width that the wrapped end parts leave free;
        /// DoRenderHorzPart clamps negative values to 0.
        /// </summary>
        public double FrameSpacing
        {
            get;
            private set;
        }
        /// <summary>
        /// Offset and SizeCap are copied from the view model by Init(ImagePartFrameViewModel).
        /// </summary>
        public double Offset
        {
            get;
            private set;
        }
        public double SizeCap
        {
            get;
            private set;
        }
        /// <summary>
        /// When true, DoRenderHorzPart shrinks the frame to fit the target rectangle instead of
        /// widening the drawn area.
        /// </summary>
        public bool AutoFit
        {
            get;
            private set;
        }

        #region プロパティ
        // プレビューのためだけにあるプロパティなので出力することはない
        public double[] CellWidthTop
        {
            get;
            private set;
        }
        public double[] CellWidthCenter
        {
            get;
            private set;
        }
        public double[] CellWidthBottom
        {
            get;
            private set;
        }
        public double[] CellHeightLeft
        {
            get;
            private set;
        }
        public double[] CellHeightCenter
        {
            get;
            private set;
        }
        public double[] CellHeightRight
        {
            get;
            private set;
        }
        /// <summary>
        /// Nine-slice spacing set by Init(ImageFrame): the share of the base width that the wrapped
        /// corners leave free; a negative value hands control of corner size to the vertical
        /// spacing.
        /// </summary>
        public double FrameSpacingHorz
        {
            get;
            private set;
        }
        /// <summary>
        /// Vertical counterpart of FrameSpacingHorz, used when the height drives corner size.
        /// </summary>
        public double FrameSpacingVert
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Nine normalized source rectangles in FramePos order; allocated once and overwritten by
        /// CreateSourceSplit on each Init.
        /// </summary>
        private Rect[] _sourcesplit = new Rect[(int)FramePos.BottomRight + 1];
        protected Rect[] SourceSplit
        {
            get
            {
                return _sourcesplit;
            }
        }

    }
}
