/*
 * Turns a Scene model element into an editable view-model tree. Parse builds child view models for
 * the scene's transition, transition pattern, template contents and variables, then rebuilds the
 * variable list from the variables the templates actually reference. Templates come from the
 * scene's own child elements or, when AttachTemplate names one, from a single template fetched
 * from the handler. Time and transition setters update the model and call AdjustTransition so the
 * transition's end lines up with the scene's end. RecalcLists writes the view-model lists back
 * into the model's child and variable collections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    /// <summary>
    /// Scene$B%*%V%8%'%/%H$N(BViewModel
    /// </summary>
    public class SceneViewModel : StageHandleViewModelBase {
        // $BBP>HMW%*%V%8%'%/%H(B
        private Scene _sceneelement = null;
        /// <summary>
        /// Direct transition; when both this and the pattern are set, AdjustTransition aligns only
        /// this one.
        /// </summary>
        private TransitionViewModelBase  _transition	= null;	// $BK$%5%]!<%H(BTransition
        /// <summary>
        /// Transition pattern, aligned by AdjustTransition only when no direct transition is set.
        /// </summary>
        private TransitionPackViewModel  _transitionpattern = null;	// TransitionPattern

        // $B%G!<%?(B
        private ObservableCollection<IBasicViewModel> _templateelement = null; // $B2A$/%F%s%W%l!<%H(RectElement

        /// <summary>
        /// Replaced wholesale by RecreateVariable; its entries come from the variables referenced
        /// by the templates.
        /// </summary>
        private ICollection<IBasicViewModel> _variables = null; // $B2AA040$NJQ?t(Brbase_Variable)

        /// <summary>
        /// $B%3%s%9%H%i%/%?(B
        /// </summary>
        public SceneViewModel(ContextHandlerViewModel handler)
            : base(handler) {
            _templateelement = null;
            _variables = null;
            // Variable view models keyed by name; Parse fills it from the model and
            // RecreateVariable uses it as the pool of existing objects to reuse.
            VariableHash = new Hashtable(11);
        }

        /// <summary>
        /// $B$3$N(BViewModel$B$NBP>HMWAG$NG=NO$rJ]<}(B
        /// </summary>
        protected override void Parse(DesignBaseElement elm) {
            if (elm == null) {
                // A null element is rejected before the cast, so the error reports access_null
                // rather than a type failure.
                throw new PhotoMovieException(Common.BasicErrorCode.access_null, "elm", GetType());
            }

            _sceneelement = elm as Scene;
            if (_sceneelement == null) {
                throw new PhotoMovieException(Common.BasicErrorCode.convert_type_failure, "(Scene):" + elm.GetType().FullName,
                                              GetType());
            }

            // Transition
            if (_sceneelement.Transition == null) {
                // Going through the setter also clears the model's transition and runs
                // AdjustTransition.
                Transition = null;
            } else {
                // ($BFCJL$JD>@\%3%s%9%H%i%/%?(B)
                var vm = CreateViewModel(_sceneelement.Transition.TargetViewModel);
                vm.Attach(_sceneelement.Transition);
                // The setter links the view model to this scene, writes its model back to the
                // scene and aligns its begin time to the scene end.
                Transition = vm;
            }

            // TransitionPattern
            if (_sceneelement.TransitionPattern == null) {
                // Assigned to the field directly, so unlike the branch below no setter side
                // effects run here.
                _transitionpattern = null;
            } else {
                // ($BFCJL$JD>@\%3%s%9%H%i%/%?(B)
                var vm = CreateViewModel(_sceneelement.TransitionPattern.TargetViewModel);
                vm.Attach(_sceneelement.TransitionPattern);
                TransitionPattern = vm;
            }

            // Templates
            if (string.IsNullOrEmpty(AttachTemplate)) { // $B%F%s%W%l!<%H$,@_Dj$5$l$F$$$J$1$l$P(B
                // $B2A$/%F%s%W%l!<%H$NJ]B8MQ%U%#!<%k%I(B
                var templates = new ObservableCollection<IBasicViewModel>();

                // $B%?%$%`%i%$%s$NDL;;(B
                foreach (IBasicModelElement r in _sceneelement.ChildElements) {
                    // With no template name, each child element of the scene gets its own view
                    // model, parented to this scene, in child order.
                    var vm = CreateViewModel(r.TargetViewModel);
                    vm.Attach(r);
                    vm.Parent = this;
                    templates.Add(vm);
                }

                Templates = templates;
            } else {
                // A template name replaces the scene's own children with one view model built from
                // the named template.
                CreateTemplateData();
            }
            // Any later change to the Templates collection rebuilds the variables through
            // RecreateVariable.
            Templates.CollectionChanged += TemplatesCollectionChanged;

            {
                // $BJQ?t$NJ]B8MQ%U%#!<%k%I(B
                List<IBasicViewModel> variables = new List<IBasicViewModel>();

                // Cleared before refilling so names from an earlier parse do not linger;
                // Hashtable.Add throws ArgumentException if two model variables share a name.
                VariableHash.Clear();
                foreach (IBasicModelElement v in _sceneelement.Variables) {
                    // v$B$NBP>HMWAG$NG=NO$N%3%T!<(B
                    var vm = CreateViewModel(v.TargetViewModel);
                    vm.Attach(v);
                    vm.Parent = this;
                    variables.Add(vm);
                    VariableHash.Add(v.Name, vm);
                }
                Variables = variables;
                // Base parsing runs here, after templates and variables are built, not at the
                // start as in the other element view models.
                base.Parse(elm);
                // Replaces the variables just built from the model with those the templates
                // reference; the model-built ones serve only as reusable entries found by name.
                RecreateVariable();
            }
        }

        void TemplatesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Every change notification from Templates rebuilds the variable list.
            RecreateVariable();
        }
        private void CreateTemplateData() {
            // $B$^$:$O(BHandler$B$+$i%F%s%W%l!<%H$r<h$C$F$/$k(B
            var template = Handler.GetTemplate(AttachTemplate);
            if (template == null) {
                // A name the handler cannot resolve fails with an Unimplemented error carrying
                // that name.
                throw new PhotoMovieException(Common.PhotoMovie.ErrorCode.Unimplemented, "Template is not Found :" + AttachTemplate, GetType());
            }
            // $B%F%s%W%l!<%H$r2C9)$7$F(B $BL>A0$r(BCanvas$B$KJQ99(B
            template.Name = "Canvas";

            // The template is renamed to "Canvas" before its view model is created and attached.
            var vm = CreateViewModel(template.TargetViewModel);

            var templates = new ObservableCollection<IBasicViewModel>();

            vm.Attach(template);
            vm.Parent = this;
            templates.Add(vm);
            // The result is a one-element collection holding the template's view model.
            Templates = templates;
        }

        protected override IBasicViewModel CreateViewModel(string viewmodelname) {
            // Transition, template and model-variable view models are created here by name through
            // ObjectCreator with this scene's handler.
            return ObjectCreator.CreateViewModel(viewmodelname, Handler);
        }

        /// <summary>
        /// $BL>A0$KBP$7$FBP>HMW%*%V%8%'%/%H$N<h$j=P$7(B$BJQ?t$+(B
        /// </summary>
        public override IBasicViewModel GetViewModel(string name) {
            // The base lookup wins; only when it finds nothing are the templates searched in
            // order, returning the first match or null.
            IBasicViewModel result = base.GetViewModel(name);
            if (result != null) {
                return result;
            }

            // Requires Templates to have been set by Parse; null entries in it are skipped.
            foreach (var vm in _templateelement) {
                if (vm != null) {
                    result = vm.GetViewModel(name);
                    if (result != null) {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// $BL>A0$KBP$7$FBP>HMW%*%V%8%'%/%H$N<h$j=P$7(B
        /// </summary>
        public override IBasicViewModel GetViewModel(string name, string prop) {
            // Same search order as the one-argument overload, passing the property name through to
            // each lookup.
            IBasicViewModel result = base.GetViewModel(name, prop);
            if (result != null) {
                return result;
            }

            foreach (var vm in _templateelement) {
                if (vm != null) {
                    result = vm.GetViewModel(name, prop);
                    if (result != null) {
                        return result;
                    }
                }
            }
            return null;
        }

        public override void RecalcLists() {
            base.RecalcLists();

            // $B2A$/%F%s%W%l!<%H$N:F9=@.(B
            _sceneelement.ChildElements.Clear();
            // With an attached template the model's children stay empty after the clear, since
            // template content is not written back to the scene.
            if (string.IsNullOrEmpty(AttachTemplate)) { // $B2A$/%F%s%W%l!<%H(B
                foreach (var vm in _templateelement) {
                    vm.RecalcLists();
                    // Each child's own RecalcLists runs before its model is added, so its nested
                    // lists are current when written back.
                    var elm = vm.AttachedModel as IBasicModelElement;
                    _sceneelement.ChildElements.Add(elm);
                }
            }

            // $BK$%5%]!<%H(BVariables
            _sceneelement.Variables.Clear();
            // Variables are written back from the rebuilt list, so only template-referenced
            // variables reach the model.
            foreach (var vm in _variables) {
                vm.RecalcLists();
                var elm = vm.AttachedModel as IBasicModelElement;
                _sceneelement.Variables.Add(elm);
            }
        }

        #region IBasicViewmodel Members

        /// <summary>
        /// $B$3$NDL$j$@$H%P%$%s%I$G$-$J$/$J$k(B
        /// </summary>
        public void RecreateVariable() {
            // $B;HMQ%F%s%W%l!<%H$rCN$i$Y$k(B
            var collects = new List<VariableCollectionTip>();
            // Only CanvasViewModel templates contribute; other templates are skipped and yield no
            // variables.
            foreach (var vm in _templateelement) {
                var cvm = vm as CanvasViewModel;
                if (cvm != null) {
                    cvm.GetVariables(string.Empty, collects);
                }
            }

            // $BJQ?t$rF@$k(B
            Hashtable hash = new Hashtable(11);
            List<IBasicViewModel> variables = new List<IBasicViewModel>();

            // Example: if VariableHash holds A and B and the templates reference A and C, A is
            // reused through AttachTarget, C is created through InitializeByTarget, and B is
            // dropped when the new hash replaces the old.
            for (int i = 0; i < collects.Count; ++i) {
                var dvm = collects[i].VariableBody as IDefineVariableViewModel;
                // Every collected entry must carry a defining variable view model, otherwise the
                // whole rebuild stops with invalid_operation.
                if (dvm == null) {
                    throw new PhotoMovieException(Common.BasicErrorCode.invalid_operation, "Target is not IDefineVariableViewModel" +
                                                  collects[i].GetType().FullName,
                                                  GetType());
                }

                // $B$9$G$KBP1~$9$kJQ?t$,JQ?t2hLL%(%j%"$K$"$k$+(B
                var vm = VariableHash[collects[i].AccessName] as IBasicViewModel;
                if (vm == null) {
                    // New reference view models are created by the handler from the type name the
                    // defining view model gives, and are named after the access name.
                    vm = Handler.CreateViewModelObject(dvm.RefferenceViewModel);

                    vm.ObjectName = collects[i].AccessName;
                    IRefferenceVariableViewModel rvm = vm as IRefferenceVariableViewModel;
                    if (!(vm is IRefferenceVariableViewModel)) {
                        throw new PhotoMovieException(Common.BasicErrorCode.invalid_operation,
                                                      "Target is not IRefferenceVariableViewModel" + vm.GetType().FullName, GetType());
                    }
                    // A new reference is initialised from the definition, while a reused one below
                    // is only re-attached to it.
                    rvm.InitializeByTarget(dvm);
                } else {
                    // $B%"%?%C%A%@%_!<(B
                    IRefferenceVariableViewModel rvm = vm as IRefferenceVariableViewModel;
                    if (!(vm is IRefferenceVariableViewModel)) {
                        throw new PhotoMovieException(Common.BasicErrorCode.invalid_operation,
                                                      "Target is not IRefferenceVariableViewModel" + vm.GetType().FullName, GetType());
                    }
                    rvm.AttachTarget(dvm);
                }
                variables.Add(vm);
                vm.Parent = this;
                // Keyed by ObjectName; two entries resolving to the same name make Hashtable.Add
                // throw ArgumentException.
                hash.Add(vm.ObjectName, vm);
            }
            // Assigned only after the loop succeeds, so a failure leaves both Variables and
            // VariableHash unchanged.
            Variables = variables;
            VariableHash = hash;
        }

        /// <summary>
        /// Transition$B$N3+;O;~4V$r%7!<%s$N=*N;$K9g$o$;$k(B
        /// </summary>
        public void AdjustTransition() {
            if (_transition != null) {
                // Places the transition so it ends with the scene: begin 1000, duration 5000 and
                // transition duration 800 give a transition begin of 5200.
                _transition.BeginTime = BeginTime + Duration - _transition.Duration;
            } else if (_transitionpattern != null) {
                _transitionpattern.BeginTime = BeginTime + Duration - _transitionpattern.Duration;
            }
            // Runs whether or not any transition exists, so the handler recomputes durations after
            // every scene timing change routed here.
            Handler.RecalcDuration();
        }

        public Hashtable VariableHash {
            // Replaced, not mutated, by RecreateVariable; the constructor and Parse give it its
            // first contents.
            get; private set;
        }

        #endregion

        #region IBasicViewmodel ???

        public override string TargetModel {
            get { return "Scene"; }
        }

        /// <summary>
        /// $B$9$4$/NO4pE@Ev$,5o;K(B...$B$J$NPy6/(B
        /// </summary>
        public override string TargetControl {
            get { return "SceneControl"; }
        }

        /// <summary>
        /// $B2A$/%F%s%W%l!<%H(Bemelemnt$B$NCf?H(B
        /// </summary>
        public ObservableCollection<IBasicViewModel> Templates {
            get { return _templateelement; }
            private set {
                // The handler helper receives the old and new collections before the field
                // changes.
                ResetHanlderForParentMaint(_templateelement, value);
                _templateelement = value;
                RaisePropertyChanged("Templates");
            }
        }

        /// <summary>
        /// Scene$B$KD>B39h$$9~$^$l$?JQ?t$H$+$$$C$?$+(B
        ///  -- Var_
        /// </summary>
        public ICollection<IBasicViewModel> Variables {
            get { return _variables; }
            private set {
                _variables = value;
                RaisePropertyChanged("Variables");
            }
        }

        #endregion

        #region IPencilViewModel Members

        public override Size CalcSize(Size sz) {
            // Scales the given size component-wise: 1920x1080 with Width 0.5 and Height 1 gives
            // 960x1080.
            sz.Width *= Width;
            sz.Height *= Height;
            return sz;
        }

        public override Size CalcSize(Size sz, Size canvassize) {
            // The canvas size is ignored; the result matches the one-argument overload.
            sz.Width *= Width;
            sz.Height *= Height;
            return sz;
        }

        #endregion

        /// <summary>
        /// $B%7!<%s$N%@%$%J%_%C%/%5%$%:$N9g@.(B
        /// </summary>
        public void CheckWidthHeight() {
            _sceneelement.CheckWidthHeight();
        }

        /// <summary>
        /// $B;~4V>pJs(B
        /// </summary>
        [ConverterAttribute(typeof(TimeToLongConverter))]
        public long BeginTime {
            get { return _sceneelement.BeginTime; }
            set {
                _sceneelement.BeginTime = value;
                RaisePropertyChanged("BeginTime");
                // Moving the scene moves its transition too, keeping the transition's end at the
                // scene's end.
                AdjustTransition();
            }
        }

        /// <summary>
        /// $B;~4V>pJs(B
        /// </summary>
        [ConverterAttribute(typeof(TimeToLongConverter))]
        public long Duration {
            get { return _sceneelement.Duration; }
            set {
                _sceneelement.Duration = value;
                RaisePropertyChanged("Duration");
                // A new scene length shifts the transition begin by the same amount.
                AdjustTransition();
            }
        }

        /// <summary>
        /// $B%7!<%s>e$N(BTransition$B%*%V%8%'%/%H(B
        /// </summary>
        public IBasicViewModel Transition {
            get { return _transition; }
            set {
                // The outgoing transition is unlinked first so it no longer refers to this scene.
                if (_transition != null) {
                    _transition.ParentScene = null;
                }
                // A value that is not a TransitionViewModelBase becomes null, which clears the
                // model's transition too.
                _transition = value as TransitionViewModelBase;
                RaisePropertyChanged("Transition");
                if (_transition != null) {
                    _transition.ParentScene = this;
                    // Keeps the scene model pointing at the same transition element the view model
                    // holds.
                    _sceneelement.Transition = _transition.AttachedModel as TransitionElement;
                } else {
                    _sceneelement.Transition = null;
                }
                AdjustTransition();
            }
        }

        public IBasicViewModel TransitionPattern {
            get { return _transitionpattern; }
            set {
                // Same order as Transition: unlink the old one, cast, link the new one, write to
                // the model, realign.
                if (_transitionpattern != null) {
                    _transitionpattern.ParentScene = null;
                }
                _transitionpattern = value as TransitionPackViewModel;
                RaisePropertyChanged("TransitionPattern");
                if (_transitionpattern != null) {
                    // The pack forwards this scene to its inner transition through its own
                    // ParentScene setter.
                    _transitionpattern.ParentScene = this;
                    _sceneelement.TransitionPattern = _transitionpattern.AttachedModel as TransitionPack;
                } else {
                    _sceneelement.TransitionPattern = null;
                }
                AdjustTransition();
            }
        }

        /// <summary>
        /// $BBP>H$N2A$/%F%s%W%l!<%HL>(B
        /// </summary>
        public string AttachTemplate {
            get { return _sceneelement.AttachTemplate; }
            set {
                _sceneelement.AttachTemplate = value;
                // The old collection is unsubscribed before it is replaced, so edits to it no
                // longer trigger rebuilds.
                if (Templates != null) {
                    Templates.CollectionChanged -= TemplatesCollectionChanged;
                }

                // Same two ways of building Templates as in Parse: the scene's children when the
                // name is empty, the named template otherwise.
                if (string.IsNullOrEmpty(value)) {
                    var templates = new ObservableCollection<IBasicViewModel>();
                    foreach (IBasicModelElement r in _sceneelement.ChildElements) {
                        var vm = CreateViewModel(r.TargetViewModel);
                        vm.Attach(r);
                        vm.Parent = this;
                        templates.Add(vm);
                    }
                    Templates = templates;
                } else {
                    CreateTemplateData();
                }
                Templates.CollectionChanged += TemplatesCollectionChanged;

                // Variables are rebuilt for the new templates before the AttachTemplate
                // notification is raised.
                RecreateVariable();
                RaisePropertyChanged("AttachTemplate");
            }
        }

        /// <summary>
        /// $BGX7J(BRectangle$B$NIA2hEy(B-$BA(@hJY$_$?$$$J$b$N(B
        /// </summary>
        [ConverterAttribute(typeof(ColorParameterConverter))]
        public DesignColor BgColor {
            get { return _sceneelement.BgColor; }
            set {
                _sceneelement.BgColor = value;
                RaisePropertyChanged("BgColor");
            }
        }
    }
}
