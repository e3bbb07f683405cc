/*
 * Sets up the photo movie engine. It pushes the WARP and 8-bit texture flags to the Direct3D
 * wrapper, starts the device, and registers the factory delegates that create animation, matrix
 * and pixel shader objects. Each factory accepts only view models implementing IBasicViewModel and
 * passes their TargetControl to ObjectCreator.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie {
    /// <summary>
    /// 初期化を行うモジュールです。
    /// </summary>
    public static class Initializer {
        /// <summary>
        /// WARPフラグ
        /// </summary>
        private static bool _usewarpflag = false;

        /// <summary>
        /// もしかして８ビットカラーのみで動作するか？
        /// </summary>
        private static bool _use8bittexture = false;

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public static void Initialize() {
            // Both flags are handed over before InitializeDirectDevice, so they must be assigned
            // before Initialize is called if they are to affect the device.
            CD3D10Wrapper.SetForceWarp(Initializer.UseWarpFlag);
            CD3D10Wrapper.SetUse8bitTexture(Use8bitTexture);
            CD3D10Wrapper.InitializeDirectDevice();
            AnimationHandler.ObjectCreateDelegate = AnimationCreate;
            BasicChildControlBase.MatrixObjectCreateDelegate = CreateMatrix;
            BasicChildControlBase.PixelShaderObjectCreateDelegate = CreatePixelShader;
            BasicWPFCanvas.ViewObjectCreateDelegate = null;
        }

        /// <summary>
        /// アニメーションクラスを生成します。
        /// </summary>
        /// <param name="viewmodel">対応するＶｉｅｗＭｏｄｅｌクラス</param>
        /// <returns>生成したアニメーションクラス</returns>
        static AnimationAction AnimationCreate(PencilViewModelBase viewmodel) {
            IBasicViewModel ibasic = viewmodel as IBasicViewModel;
            // Any view model not implementing IBasicViewModel is rejected with a
            // PhotoMovieException carrying WrongTimeGroup.
            if (viewmodel is IBasicViewModel == false) {
                throw new PhotoMovieException(BasicErrorCode.WrongTimeGroup, "viewmodel", typeof(Initializer));
            }
            return ObjectCreator.CreateAnimationAction(ibasic.TargetControl);
        }

        /// <summary>
        /// 画像処理クラスを生成します。
        /// </summary>
        /// <param name="viewmodel">対応するＶｉｅｗＭｏｄｅｌクラス</param>
        /// <returns>生成した画像処理クラス</returns>
        static IPixelShader CreatePixelShader(PencilViewModelBase viewmodel) {
            IBasicViewModel ibasic = viewmodel as IBasicViewModel;
            if (viewmodel is IBasicViewModel == false) {
                throw new PhotoMovieException(BasicErrorCode.WrongTimeGroup, "viewmodel", typeof(Initializer));
            }
            return ObjectCreator.CreatePixelShader(ibasic.TargetControl);
        }

        /// <summary>
        /// マトリクスを生成します。
        /// </summary>
        /// <param name="viewmodel">対応するＶｉｅｗＭｏｄｅｌクラス</param>
        /// <returns>生成したマトリクスクラス</returns>
        static MatrixResourceBase CreateMatrix(PencilViewModelBase viewmodel) {
            IBasicViewModel ibasic = viewmodel as IBasicViewModel;
            if (viewmodel is IBasicViewModel == false) {
                throw new PhotoMovieException(BasicErrorCode.WrongTimeGroup, "viewmodel", typeof(Initializer));
            }
            // The as cast yields null when the created resource is not a MatrixResourceBase.
            return ObjectCreator.CreateResource(ibasic.TargetControl)as MatrixResourceBase;
        }

        /// <summary>
        /// ワープフラグを得たり設定したりします。
        /// </summary>
        public static bool UseWarpFlag {
            // Only stored here; the wrapper receives it at the next Initialize call.
            set { _usewarpflag = value; }
            get { return _usewarpflag; }
        }

        /// <summary>
        /// もしかして８ビットカラーのみで動作するか？
        /// </summary>
        public static bool Use8bitTexture {
            get { return _use8bittexture; }
            // Unlike UseWarpFlag, the setter also pushes the value to the wrapper at once.
            set { CD3D10Wrapper.SetUse8bitTexture(value);_use8bittexture = value; }
        }
    }
}
