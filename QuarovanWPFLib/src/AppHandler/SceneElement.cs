/*
 * Wraps a SceneViewModel: one CanvasElement per CanvasViewModel in its Templates, VarElement
 * wrappers for its Variables, and transition wrappers whose view models are written back through
 * the property setters. Attach builds canvases, then variables, then transitions. Typed lookups
 * find variables by name or caption. SceneComparer sorts scene elements by BeginTime, and
 * TextSceneElement lets a caller swap in a ready-made canvas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections;


namespace Quarovan.WPFLib.AppHandler
{
    /// <summary>
    /// Non-generic IComparer, so it can sort object arrays or ArrayList contents holding
    /// SceneElement items.
    /// </summary>
    public class SceneComparer : IComparer
    {
        /// <summary>
        /// 実行時間の比較
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        int IComparer.Compare(Object x, Object y)
        {
            SceneElement vm_x = x as SceneElement;
            SceneElement vm_y = y as SceneElement;

            // Items that are not SceneElement sort before scene elements: x null and y a scene
            // gives -1, and two such items compare equal.
            if (vm_x == null || vm_y == null)
            {
                if (vm_x == null && vm_y == null)
                {
                    return 0;
                }
                else if (vm_x != null)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            // Example: BeginTime 100 against 50 gives 1, 50 against 100 gives -1, and equal times
            // give 0; after the equality test the >= acts as >.
            if (vm_x.BeginTime == vm_y.BeginTime)
            {
                return 0;
            }
            else if (vm_x.BeginTime >= vm_y.BeginTime)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    public class SceneElement : StageChildElementBase
    {
        private TransitionElement _transition = null;
        private TransitionPackElement _transitionpattern = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SceneElement()
            : base()
        {
            this.Canvases = new ObservableCollection<CanvasElement>();

            // 変数コレクションを初期化
            this.Variables = new ObservableCollection<VarElement>();
        }

        /// <summary>
        /// Only the canvases are disposed here; Variables are not.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CollectionHelper.Disposing(this.Canvases);
            }
            base.Dispose(disposing);
        }

        protected override void Attach(IBasicViewModel handler)
        {
            // base.Attach sets the effect, matrix and stage handlers before SceneHandler and the
            // scene's own wrappers are built.
            base.Attach(handler);
            this.SceneHandler = handler as SceneViewModel;

            this.AttachCanvas();
            // Assigns through the properties, so each created wrapper's VmBase is written back
            // into SceneHandler, or null when a factory gives null.
            this.AttachTransition();
        }

        protected virtual void AttachCanvas()
        {
            // Only CanvasViewModel templates get wrappers; other template entries are skipped.
            CollectionHelper.Disposing(this.Canvases);
            foreach (IBasicViewModel vm in this.SceneHandler.Templates)
            {
                CanvasViewModel canvas = vm as CanvasViewModel;

                if (canvas != null )
                { 
                    var arg = new CanvasElement();
                    arg.Attach(canvas, this.Context);

                    this.Canvases.Add(arg);
                }
            }

            // Rebuilt after the canvases so the variable list is refreshed every time the canvases
            // are, including from the AttachTemplate setter.
            this.AttachVariable();
        }

        protected void AttachVariable()
        {
            // Cleared without disposing, then refilled; view models for which CreateVarElement
            // returns null are left out.
            this.Variables.Clear();

            foreach (IBasicViewModel arg in this.SceneHandler.Variables)
            {
                VarElement varelm = VarElement.CreateVarElement(arg);
                if (varelm != null)
                {
                    this.Variables.Add(varelm);
                }
            }
        }

        /// <summary>
        /// Matches only the direct canvases by Name; use GetChildElement for elements inside them.
        /// </summary>
        public CanvasElement GetCanvas(string name)
        {
            foreach (CanvasElement canvas in this.Canvases)
            {
                if (canvas.Name == name)
                {
                    return canvas;
                }
            }

            return null;
        }

        public void SetCanvasElementFromTemplate(string name)
        {
            // When the context returns null, nothing in the scene changes.
            var tmp = this.Context.CreateCanvasFromTemplate(name);
            if (tmp != null)
            {
                // Old canvases are disposed and Templates emptied before adding, so Canvases and
                // Templates each end up holding exactly this one canvas.
                CollectionHelper.Disposing(this.Canvases);

                this.SceneHandler.Templates.Clear();

                this.Canvases.Add(tmp);
                this.SceneHandler.Templates.Add(tmp.CanvasHandler);
                this.AttachVariable();
            }
        }

        /// <summary>
        /// Delegates to each canvas's depth-first search in order; a canvas's own name is never
        /// matched here.
        /// </summary>
        public override ChildElementBase GetChildElement(string name)
        {
            ChildElementBase child;

            foreach (CanvasElement canvas in this.Canvases)
            {
                child = canvas.GetChildElement(name);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        private VarElement GetVar(string name, Type type)
        {
            VarElement var = null;
            foreach (VarElement va in this.Variables)
            {
                // The type test runs before the name test, so a variable of the wrong kind is
                // skipped even if its name matches. Example: with [DoubleVar "title", StringVar
                // "title"], GetStringVar("title") returns the second.
                if (type.IsAssignableFrom(va.GetType()))
                {
                    if (va != null && va.Name == name)
                    {
                        var = va;
                        break;
                    }
                }
            }

            return var;
        }

        /// <summary>
        /// Same search as GetVar, but keyed on Caption instead of Name.
        /// </summary>
        private VarElement GetVarFromCaption(string name, Type type)
        {
            VarElement var = null;
            foreach (VarElement va in this.Variables)
            {
                if (type.IsAssignableFrom(va.GetType()))
                {
                    if (va != null && va.Caption == name)
                    {
                        var = va;
                        break;
                    }
                }
            }

            return var;
        }

        public StringVarElement GetStringVar(string name)
        {
            // The as-cast cannot fail after GetVar's type test, so null here means no variable of
            // this kind has the name.
            var result = GetVar(name, typeof(StringVarElement)) as StringVarElement;

            return result;
        }

        public StringVarElement GetStringVarByCaption(string name)
        {
            var result = GetVarFromCaption(name, typeof(StringVarElement)) as StringVarElement;

            return result;
        }

        public DoubleVarElement GetDoubleVar(string name)
        {
            var result = GetVar(name, typeof(DoubleVarElement)) as DoubleVarElement;

            return result;
        }

        public DoubleVarElement GetDoubleVarByCaption(string name)
        {
            var result = GetVarFromCaption(name, typeof(DoubleVarElement)) as DoubleVarElement;

            return result;
        }

        public ImageVarElement GetImageVar(string name)
        {
            var result = GetVar(name, typeof(ImageVarElement)) as ImageVarElement;

            return result;
        }

        public ImageVarElement GetImageVarByCaption(string name)
        {
            var result = GetVarFromCaption(name, typeof(ImageVarElement)) as ImageVarElement;

            return result;
        }

        public StockImageElement GetStockImage(string name)
        {
            var result = GetVar(name, typeof(StockImageElement)) as StockImageElement;

            return result;
        }

        public StockImageElement GetStockImageByCaption(string name)
        {
            var result = GetVarFromCaption(name, typeof(StockImageElement)) as StockImageElement;

            return result;
        }

        public void RecreateVariable()
        {
            // The view model regenerates first, so AttachVariable reads the new list.
            this.SceneHandler.RecreateVariable();

            this.AttachVariable();
        }

        public void SetTransition(string key)
        {
            // A null or empty key clears both transitions; the setters write null into
            // SceneHandler as well.
            if (string.IsNullOrEmpty(key))
            {
                this.Transition = null;
                this.TransitionPattern = null;
                return;
            }
            // One stock object is offered to both factories, and each result, null or not,
            // replaces the current value.
            var tmp = this.Context.CreateStockObject(key);
            this.Transition = TransitionElement.Create(tmp, this.Context);
            this.TransitionPattern = TransitionPackElement.Create(tmp, this.Context);
        }

        protected void AttachTransition()
        {
            this.Transition = TransitionElement.Create(this.SceneHandler.Transition, this.Context);
            this.TransitionPattern = TransitionPackElement.Create(this.SceneHandler.TransitionPattern, this.Context);
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public SceneViewModel SceneHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// キャンバス
        /// </summary>
        public ObservableCollection<CanvasElement> Canvases
        {
            get;
            private set;
        }

        /// <summary>
        /// 変数一覧
        /// </summary>
        public ObservableCollection<VarElement> Variables
        {
            get;
            private set;
        }

        /// <summary>
        /// テンプレート
        /// </summary>
        public string AttachTemplate
        {
            get
            {
                return this.SceneHandler.AttachTemplate;
            }
            set
            {
                this.SceneHandler.AttachTemplate = value;
                this.RaisePropertyChanged("AttachTemplate");
                // Canvases are rebuilt from SceneHandler.Templates as they stand after the new
                // template name is assigned.
                this.AttachCanvas();
            }
        }

        /// <summary>
        /// 開始時刻
        /// </summary>
        public long BeginTime
        {
            get
            {
                return this.SceneHandler.BeginTime;
            }
            set
            {
                this.SceneHandler.BeginTime = value;
                this.RaisePropertyChanged("BeginTime");
            }
        }

        /// <summary>
        /// 実行時間
        /// </summary>
        public long Duration
        {
            get
            {
                return this.SceneHandler.Duration;
            }
            set
            {
                this.SceneHandler.Duration = value;
                this.RaisePropertyChanged("Duration");
            }
        }

        /// <summary>
        /// トレジション
        /// </summary>
        public TransitionElement Transition
        {
            get
            {
                return this._transition;
            }
            set
            {
                this._transition =value;
                if (this._transition != null)
                {
                    // Keeps SceneHandler.Transition pointing at the view model of the wrapper held
                    // here.
                    this.SceneHandler.Transition = this._transition.VmBase as IBasicViewModel;
                }
                else
                {
                    this.SceneHandler.Transition = null;
                }
                this.RaisePropertyChanged("Transition");
            }
        }

        /// <summary>
        /// トレジション・パターン
        /// </summary>
        public TransitionPackElement TransitionPattern
        {
            get
            {
                return this._transitionpattern;
            }
            set
            {
                this._transitionpattern = value;
                if (this._transitionpattern != null)
                {
                    this.SceneHandler.TransitionPattern = this._transitionpattern.VmBase as IBasicViewModel;
                }
                else
                {
                    this.SceneHandler.TransitionPattern = null;
                }
                this.RaisePropertyChanged("TransitionPattern");
            }
        }

        public DesignColor BgColor
        {
            get
            {
                return this.SceneHandler.BgColor;
            }
            set
            {
                this.SceneHandler.BgColor = value;
                this.RaisePropertyChanged("BgColor");
            }
        }
    }

    public class TextSceneElement : SceneElement
    {
        protected override void Attach(IBasicViewModel handler)
        {
            base.Attach(handler);
        }

        /// <summary>
        /// Same replacement as SetCanvasElementFromTemplate, but with a canvas the caller has
        /// already built and attached.
        /// </summary>
        public void SetCanvas(CanvasElement elm)
        {
            CollectionHelper.Disposing(this.Canvases);

            this.SceneHandler.Templates.Clear();

            this.Canvases.Add(elm);
            this.SceneHandler.Templates.Add(elm.CanvasHandler);

            this.AttachVariable();
        }
    }
}
