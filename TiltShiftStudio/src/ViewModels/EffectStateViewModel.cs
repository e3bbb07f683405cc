/*
 * Pairs a time ratio and an easing choice with a SceneImageVariableViewModel. Assigning
 * EffectState looks up four named child view models and exposes them as properties. Changing
 * EasingParam rebuilds Spline from a fixed table of KeySpline control points, and that table is
 * indexed by the enum's integer value.
 */
using System.Windows.Media.Animation;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;


namespace TiltShiftStudio.ViewModels
{
    public class EffectStateViewModel : VMBase
    {
        /// <summary>
        /// Entry order must match EasingParamater declaration order. Entry 0, (0,0)-(1,1), puts
        /// both control points on the diagonal, which gives linear timing.
        /// </summary>
        private static KeySpline[] _splinearray = new KeySpline[]
        {
            new KeySpline(0.0, 0.0, 1.0, 1.0),
            new KeySpline(0.2, 0.8, 0.8, 1.0),
            new KeySpline(0.2, 0.0, 0.8, 0.2),
            new KeySpline(0.7, 0.3, 0.3, 0.7),
            new KeySpline(0.3, 0.7, 0.7, 0.3),
        };

        public EffectStateViewModel()
        {
            // The field is set directly because the default value is already なし (0), so the
            // property setter would return early and Spline would stay null.
            _easingparam = EasingParamater.なし;
            SetMySpline();
        }

        private void SetMySpline()
        {
            // A value outside the table, such as (EasingParamater)7 from a cast, falls back to
            // index 0, the linear curve.
            int i = (int)this.EasingParam;
            if (i < 0 || i >= _splinearray.Length)
                i = 0;
            // A new KeySpline is built for each instance, so changing Spline never alters the
            // shared static table.
            Spline = new KeySpline(_splinearray[i].ControlPoint1, _splinearray[i].ControlPoint2);
        }

        double _stateTimeRatio;
        public double StateTimeRatio
        {
            get { return _stateTimeRatio; }
            set { 
                _stateTimeRatio = value;
                this.OnPropertyChanged("StateTimeRatio");
            }
        }

        public PencilViewModelBase TiltShiftEffect { get; private set; }
        public PencilViewModelBase EdgeShadowEffect { get; private set; }
        public PencilViewModelBase ContrastEffect { get; private set; }
        public PencilViewModelBase BrightnessEffect { get; private set; }

        EasingParamater _easingparam;
        public EasingParamater EasingParam
        {
            get
            {
                return _easingparam;
            }
            set
            {
                // An unchanged value keeps the current Spline instance.
                if (_easingparam == value)
                    return;
                _easingparam = value;
                SetMySpline();
            }
        }

        public KeySpline Spline { get; private set; }


        SceneImageVariableViewModel _effectState;
        public  SceneImageVariableViewModel EffectState
        {
            get
            {
                return _effectState;
            }
            set
            {
                _effectState = value;
                // Assigning null leaves the four effect properties as they were. The as cast
                // yields null for any lookup result that is not a PencilViewModelBase.
                if (_effectState != null)
                {
                    this.TiltShiftEffect = _effectState.GetViewModel("TiltShiftEffect") as PencilViewModelBase;
                    this.EdgeShadowEffect = _effectState.GetViewModel("EdgeShadowEffect") as PencilViewModelBase;
                    this.ContrastEffect = _effectState.GetViewModel("ContrastEffect") as PencilViewModelBase;
                    this.BrightnessEffect = _effectState.GetViewModel("BrightnessEffect") as PencilViewModelBase;
                }
                this.OnPropertyChanged("EffectState");
            }
        }



    }

    public enum EasingParamater
    {
        なし,
        先行,
        追い込み,
        Ｓ字中央急,
        Ｓ字中央緩,
    }

}
