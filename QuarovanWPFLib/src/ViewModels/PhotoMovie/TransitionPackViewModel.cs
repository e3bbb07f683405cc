/*
 * Wraps a TransitionPack model element. Parse checks the element type, builds a view model for the
 * pack's inner transition if it has one, and builds four lists of previous and post effects and
 * matrices. The pack keeps the inner transition in step with itself, pushing its duration, begin
 * time and owning scene down to it. Duration lives in the model, while BeginTime is held only in
 * this view model and is set by SceneViewModel.AdjustTransition when this pack is the scene's
 * pattern. Size calculations ignore their input and return 1 by 1.
 */
using System.Collections.ObjectModel;
using System.Windows;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    /// <summary>
    /// Transition$B7?N`$N(BViewModel
    /// </summary>
    public class TransitionPackViewModel : ElementViewModelBase {
        // $BBP>HMW%*%V%8%'%/%H(B
        private TransitionPack _pack = null;
        /// <summary>
        /// Inner transition; receives this pack's duration, begin time and parent scene whenever
        /// those change here.
        /// </summary>
        private TransitionViewModelBase _transition = null;

        /// <summary>
        /// The four lists are built in Parse from the model's lists, and only Parse replaces them.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> _preveffects = null; // $B@Z$jBX$(A0$NA(@hJYM?(B
        private ObservableCollection<PencilViewModelBase> _prevmatrixs = null; // $B@Z$jBX$(A0$NOH>=jJJMQJQ498!(B
        private ObservableCollection<PencilViewModelBase> _posteffects = null; // $B@Z$jBX$(8e$NA(@hJYM?(B
        private ObservableCollection<PencilViewModelBase> _postmatrixs = null; // $B@Z$jBX$(8e$NOH>=jJJMQJQ498!(B

        // $B%G!<%?(B
        private SceneViewModel _parentscene = null;

        /// <summary>
        /// Starts at 0 and is not written to the pack model; the owning scene's AdjustTransition
        /// sets it from the scene's end.
        /// </summary>
        private long _begintime = 0;			// $B$3$N(BTransition$B$,%O%s%I%j%s%0$5$l$k;~4V(B($BJQ2=2DG=(B)

        /// <summary>
        /// $B%3%s%9%H%i%/%?(B
        /// </summary>
        public TransitionPackViewModel(ContextHandlerViewModel handler)
            : base(handler) {
        }

        /// <summary>
        /// $B$3$N(BViewModel$B$NBP>HMWAG$NG=NO$rJ]<}(B
        /// </summary>
        protected override void Parse(DesignBaseElement elm) {
            // Base parsing comes first here, before the type check.
            base.Parse(elm);

            _pack = elm as TransitionPack;
            if (_pack == null) {
                throw new PhotoMovieException(Common.BasicErrorCode.convert_type_failure, "(TransitionPack):" + elm.GetType().FullName,
                                              GetType());
            }

            // Transition$B$N:n@.(B
            if (_pack.Transition == null) {
                // Assigned to the field rather than through the setter, so no scene adjustment
                // runs for a pack without a transition.
                _transition = null;
            } else {
                // ($BFCJL$JD>@\%3%s%9%H%i%/%?(B)
                var vm = CreateViewModel(_pack.Transition.TargetViewModel);
                vm.Attach(_pack.Transition);
                // Through the setter the new transition takes the pack's duration; unless a parent
                // scene is already set, no scene realignment runs.
                Transition = vm;
            }

            // List construction is delegated to CreateEffectList and CreateMatrixList with the
            // model's four source lists.
            PrevEffects = CreateEffectList(_pack.PrevEffects);
            PostEffects = CreateEffectList(_pack.PostEffects);
            PrevMatrixs = CreateMatrixList(_pack.PrevMatrixs);
            PostMatrixs = CreateMatrixList(_pack.PostMatrixs);
        }

        /// <summary>
        /// Shared 1x1 size; Size is a value type, so each caller receives its own copy.
        /// </summary>
        private static Size _normsize = new Size(1.0, 1.0);

        /// <summary>
        /// $BBP>H%5%$%:$r;;=P(B
        /// </summary>
        /// <returns>$B;;=P$9$k;~$KA4BN$N%5%$%:$G3NHN$5$l$F$$$l$P(B1</returns>
        public override Size CalcSize(Size sz) {
            // The input size is ignored: a pack reports 1 by 1, so 1920x1080 in gives 1x1 out.
            return _normsize;
        }

        /// <summary>
        /// $B%-%c%s%P%9$N%5%$%:$r>r7o$K;;=P(B
        /// </summary>
        public override Size CalcSize(Size sz, Size canvassize) {
            return _normsize;
        }

        /// <summary>
        /// Transition-$B$NF0:n$N@)8f(B
        /// </summary>
        public SceneViewModel ParentScene {
            get { return _parentscene; }
            set {
                // No change notification is raised; the value is only stored and passed to the
                // inner transition.
                _parentscene = value;
                if (_transition != null) {
                    _transition.ParentScene = value;
                }
            }
        }

        public override string TargetModel {
            get { return "TransitionPack"; }
        }

        public override string TargetControl {
            get { return "TransitionPack"; }
        }

        // $B%W%m%Q%F%#(B

        /// <summary>
        /// $B%7!<%s>e$N(BTransition$B%*%V%8%'%/%H(B
        /// </summary>
        public IBasicViewModel Transition {
            get { return _transition; }
            set {
                if (_transition != null) {
                    // The replaced transition is detached from the scene before the new one is
                    // linked.
                    _transition.ParentScene = null;
                }
                _transition = value as TransitionViewModelBase;
                RaisePropertyChanged("Transition");
                if (_transition != null) {
                    _transition.ParentScene = ParentScene;
                    // The transition adopts the pack's duration, so a transition attached here is
                    // overwritten with the pack's length.
                    _transition.Duration = Duration; // $B1B$o$:8!HD$O;E?M$;(B
                    _pack.Transition = _transition.AttachedModel as TransitionElement;
                } else {
                    _pack.Transition = null;
                }
                // With a parent scene, realigns begin times and lets the handler recompute
                // durations.
                if (ParentScene != null) {
                    ParentScene.AdjustTransition();
                }
            }
        }

        /// <summary>
        /// $B;~4V>pJs(B
        /// </summary>
        public long BeginTime {
            get { return _begintime; }
            set {
                _begintime = value;
                if (_transition != null) {
                    // Forwarded so the inner transition starts together with the pack.
                    _transition.BeginTime = value;
                }
                RaisePropertyChanged("BeginTime");
            }
        }

        /// <summary>
        /// $B;~4V>pJs(B
        /// </summary>
        public long Duration {
            get { return _pack.Duration; }
            set {
                // Example: scene begin 0, length 6000; setting 1500 here makes AdjustTransition
                // set the pack and its transition to begin at 4500, when the pack is the scene's
                // pattern and no direct transition is set.
                _pack.Duration = value;
                if (_transition != null) {
                    _transition.Duration = value;
                }
                RaisePropertyChanged("Duration");
                if (ParentScene != null) {
                    ParentScene.AdjustTransition();
                }
            }
        }

        /// <summary>
        /// $B@Z$jBX$(A0$NA(@hJY(B
        /// </summary>
        public bool PrevFront {
            get { return _pack.PrevFront; }
            set {
                _pack.PrevFront = value;
                RaisePropertyChanged("PrevFront");
            }
        }

        public bool Alias {
            get { return _pack.Alias; }
            set {
                _pack.Alias = value;
                RaisePropertyChanged("Alias");
            }
        }

        /// <summary>
        /// $B@Z$jBX$(A0$NA(@hJY(B
        /// </summary>
        public ObservableCollection<PencilViewModelBase> PrevEffects {
            get { return _preveffects; }
            private set {
                // Private setter: only Parse replaces the list; the notification lets bound views
                // switch to the new collection.
                _preveffects = value;
                RaisePropertyChanged("PrevEffects");
            }
        }

        /// <summary>
        /// $B@Z$jBX$(A0$NJQ498!(B
        /// </summary>
        public ObservableCollection<PencilViewModelBase> PrevMatrixs {
            get { return _prevmatrixs; }
            private set {
                _prevmatrixs = value;
                RaisePropertyChanged("PrevMatrixs");
            }
        }

        /// <summary>
        /// $B@Z$jBX$(8e$NA(@hJY(B
        /// </summary>
        public ObservableCollection<PencilViewModelBase> PostEffects {
            get { return _posteffects; }
            private set {
                _posteffects = value;
                RaisePropertyChanged("PostEffects");
            }
        }

        /// <summary>
        /// $B@Z$jBX$(8e$NJQ498!(B
        /// </summary>
        public ObservableCollection<PencilViewModelBase> PostMatrixs {
            get { return _postmatrixs; }
            private set {
                _postmatrixs = value;
                RaisePropertyChanged("PostMatrixs");
            }
        }
    }
}
