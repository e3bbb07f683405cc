/*
 * Keeps a scene's reference to an image variable in step with that variable's view model for
 * EndPosition. Parse requires a SceneImageVariableExt model; InitializeByTarget pulls EndPosition
 * from the variable, AttachToTarget pushes the scene's value to it, and the EndPosition setter
 * writes to both. Changes coming back from the variable for EndPosition are ignored, so the two
 * never echo each other.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using TiltShiftStudio.Models;

namespace TiltShiftStudio.ViewModels
{
    public class SceneImageVariableExtViewModel:SceneImageVariableViewModel
    {
        public SceneImageVariableExtViewModel(ContextHandlerViewModel handler) : base(handler)
        {

        }

        private SceneImageVariableExt _sceneimagevariableext;

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _sceneimagevariableext = elm as SceneImageVariableExt;
            //静的クラス の変換
            if (_sceneimagevariableext == null)
            {
                throw new PhotoMovieException(BasicErrorCode.緊急停止, "(SceneImageVariableExt):" + elm.GetType().FullName, GetType());
            }

        }

        /// <summary>
        /// シーン側の参照要素モデルのプロパティを初期化 　通常の画像変数の初期化の場合未使用
        /// </summary>
        public override void InitializeByTarget(IDefineVariableViewModel target)
        {
            base.InitializeByTarget(target);
            // The target must be the extended image variable view model; any other type stops with
            // an exception.
            _targetvariable = target as ImageVariableExtViewModel;

            if (_targetvariable == null)
            {
                throw new PhotoMovieException(BasicErrorCode.緊急停止, "(ImageVariableExtViewModel):" + target.GetType().FullName, GetType());
            }

            // Goes through the setter, which also writes the same value back to the target; that
            // echo is dropped by TargetVariablePropertyChanged.
            EndPosition = _targetvariable.EndPosition;
        }

        /// <summary>
        /// Variable     無駄なバインディングをなくすためにviewmodelで実装
        /// </summary>
        ImageVariableExtViewModel _targetvariable;
        protected override void AttachToTarget(ImageVariableViewModel target)
        {
            base.AttachToTarget(target);
            _targetvariable = target as ImageVariableExtViewModel;
            // On attach, the scene's value wins over the variable's.
            _targetvariable.EndPosition = EndPosition;
        }
        protected override void TargetVariablePropertyChanged(string name)
        {
            //Variableの要素が変更→Sceneにも反映  　2重ル-プになってしまうため一部のみ行う。
            if (name == "EndPosition")
            {
                return;
            }
            //デフォルトの挙動
            base.TargetVariablePropertyChanged(name);
        }

        /// <summary>
        ///  終了位置
        /// </summary>
        public long EndPosition
        {
            get
            {
                return _sceneimagevariableext.EndPosition;
            }
            set
            {
                _sceneimagevariableext.EndPosition = value;
                if (_targetvariable != null)
                {
                    _targetvariable.EndPosition = value;
                }
                OnPropertyChanged("EndPosition");
            }
        }
        public override string TargetModel
        {
            get { return "SceneImageVariableExt"; }
        }
    }
}
