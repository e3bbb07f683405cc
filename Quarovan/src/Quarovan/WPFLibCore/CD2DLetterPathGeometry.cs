/*
 * Holds per-glyph metrics as plain settable doubles, in two groups. Horizontal layout uses the ABC
 * values, top position, baseline and font pitch. Vertical layout uses the vertical ABC values,
 * left position, vertical baseline, horizontal pitch and vertical top position. Every metric
 * starts at zero. If setting them up does not finish, the constructor releases the base resource
 * before the exception leaves.
 */
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region CD2DLetterPathGeometry
    public partial class CD2DLetterPathGeometry : CD2DResource
    {
        public double AbcA
        {
            get { return this.abc_a; }
            set { this.abc_a = value; }
        }

        public double AbcB
        {
            get { return this.abc_b; }
            set { this.abc_b = value; }
        }

        public double AbcC
        {
            get { return this.abc_c; }
            set { this.abc_c = value; }
        }

        public double TopPosition
        {
            get { return this.topposition; }
            set { this.topposition = value; }
        }

        public double BaseLine
        {
            get { return this.baseline; }
            set { this.baseline = value; }
        }

        public double FontPitch
        {
            get { return this.fontpitch; }
            set { this.fontpitch = value; }
        }

        /// <summary>
        /// The vertical values are separate fields, so setting AbcA leaves VertAbcA unchanged.
        /// </summary>
        public double VertAbcA
        {
            get { return this.vertabc_a; }
            set { this.vertabc_a = value; }
        }

        public double VertAbcB
        {
            get { return this.vertabc_b; }
            set { this.vertabc_b = value; }
        }

        public double VertAbcC
        {
            get { return this.vertabc_c; }
            set { this.vertabc_c = value; }
        }

        public double LeftPosition
        {
            get { return this.leftposition; }
            set { this.leftposition = value; }
        }

        public double VertBaseLine
        {
            get { return this.vertbaseline; }
            set { this.vertbaseline = value; }
        }

        public double HorzPitch
        {
            get { return this.horzpitch; }
            set { this.horzpitch = value; }
        }

        public double VertTopPosition
        {
            get { return this.verttopposition; }
            set { this.verttopposition = value; }
        }

        /// <summary>
        /// InitializeSucceeded becomes true only after every assignment in the try block. So
        /// finally calls base.Dispose(true) only when an exception escaped first, and the base
        /// resource is not left held by an object the caller never receives.
        /// </summary>
        public CD2DLetterPathGeometry()
        {
            bool InitializeSucceeded = false;
            try
            {
                this.abc_c = 0;
                this.abc_b = 0;
                this.abc_a = 0;
                this.fontpitch = 0;
                this.baseline = 0;
                this.topposition = 0;
                this.vertabc_c = 0;
                this.vertabc_b = 0;
                this.vertabc_a = 0;
                this.horzpitch = 0;
                this.vertbaseline = 0;
                this.leftposition = 0;

                InitializeSucceeded = true;
            }
            finally
            {
                if (false == InitializeSucceeded)
                {
                    base.Dispose(true);
                }
            }
        }
        private double abc_a;
        private double abc_b;
        private double abc_c;
        private double topposition;
        private double baseline;
        private double fontpitch;
        private double vertabc_a;
        private double vertabc_b;
        private double vertabc_c;
        private double leftposition;
        private double vertbaseline;
        private double horzpitch;
        private double verttopposition;
        private unsafe static char* s_pMyClass;
    }
    #endregion
}
