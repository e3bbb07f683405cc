/*
 * Abstract base for scene elements that wraps an ElementViewModelBase and forwards layout, style
 * and loop settings to it, raising PropertyChanged on the wrapper after each write. Attach builds
 * ElementBase and MatrixElement wrappers for the view model's effects and matrices; after that,
 * any change to the Effects or Matrixs lists rewrites the matching view-model list in the same
 * order. The static CreateElement picks the concrete wrapper type for a view model.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common;
using Microsoft.Practices.Prism.ViewModel;


namespace Quarovan.WPFLib.AppHandler
{
    /// <summary>
    /// 子画面要素
    /// </summary>
    public abstract class ChildElementBase : AnimatedElementBase
    {
        /// <summary>
        /// Set by Attach and null until then, or when the handler is not an ElementViewModelBase;
        /// every forwarding member dereferences it, so all of them need Attach first.
        /// </summary>
        private ElementViewModelBase _element = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected ChildElementBase()
        {
            this.Effects = new ObservableCollection<ElementBase>();
            this.Matrixs = new ObservableCollection<MatrixElement>();

            // Subscribed here so that edits made to Effects or Matrixs after Attach are written
            // back to the view model.
            this.Effects.CollectionChanged += new NotifyCollectionChangedEventHandler(EffectsCollectionChanged);
            this.Matrixs.CollectionChanged += new NotifyCollectionChangedEventHandler(MatrixsCollectionChanged);
        }

        /// <summary>
        /// 最終アタッチ
        /// </summary>
        /// <param name="handler"></param>
        protected override void Attach(IBasicViewModel handler)
        {
            // AttachEffect and AttachMatrix read _element, so it must be set before they run.
            base.Attach(handler);
            this._element = handler as ElementViewModelBase;

            this.AttachEffect();
            this.AttachMatrix( );
        }

        /// <summary>
        /// エフェクト要素生成
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        protected ElementBase CreateEffectElement(IBasicViewModel vm)
        {
            // An effect wrapper is tried first; only when that gives null is a transition wrapper
            // tried, and its result is returned as is.
            var effect = EffectElement.Create(vm, this.Context);
            if (effect != null )
            {
                return effect;
            }
            return TransitionElement.Create(vm, this.Context);
        }

        /// <summary>
        /// エフェクト要素を最終アタッチ
        /// </summary>
        private void AttachEffect()
        {
            // Unsubscribing first keeps each Add below from triggering EffectsCollectionChanged,
            // which would clear and refill _element.Effects while this foreach is enumerating it.
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            this.Effects.CollectionChanged -= new NotifyCollectionChangedEventHandler(EffectsCollectionChanged);

            CollectionHelper.Disposing(this.Effects);
            // The typed foreach casts each item, so an entry that is not a PencilViewModelBase
            // throws InvalidCastException.
            foreach (PencilViewModelBase pencil in this._element.Effects)
            {
                IBasicViewModel vm = pencil as IBasicViewModel;
                if (vm != null)
                {
                    var effect = this.CreateEffectElement(vm);
                    this.Effects.Add(effect);
                }
            }

            this.Effects.CollectionChanged += new NotifyCollectionChangedEventHandler(EffectsCollectionChanged);
        }

        /// <summary>
        /// Linear search over direct effects only; returns the first with a matching Name, or null.
        /// </summary>
        public ElementBase GetEffect( string name )
        {
            foreach (ElementBase elm in this.Effects)
            {
                if (elm.Name == name)
                {
                    return elm;
                }
            }

            return null;
        }

        /// <summary>
        /// エフェクト要素変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EffectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the whole view-model list for any kind of change; removing e1 from [e1, e2]
            // leaves _element.Effects holding only e2.VmBase.
            this._element.Effects.Clear();
            foreach (ElementBase elm in this.Effects)
            {
                this._element.Effects.Add(elm.VmBase);
            }
        }

        /// <summary>
        /// 変換要素最終アタッチ
        /// </summary>
        private void AttachMatrix()
        {
            // Same unsubscribe, rebuild, resubscribe order as AttachEffect, for the same reason.
            this.Matrixs.CollectionChanged -= new NotifyCollectionChangedEventHandler(MatrixsCollectionChanged);

            CollectionHelper.Disposing(this.Matrixs);
            foreach (PencilViewModelBase pencil in this._element.Matrixs)
            {
                IBasicViewModel vm = pencil as IBasicViewModel;
                if (vm != null)
                {
                    var matrix = new MatrixElement();
                    matrix.Attach(vm, this.Context);

                    this.Matrixs.Add(matrix);
                }
            }

            this.Matrixs.CollectionChanged += new NotifyCollectionChangedEventHandler(MatrixsCollectionChanged);
        }

        public MatrixElement GetMatrix(string name)
        {
            foreach (MatrixElement elm in this.Matrixs)
            {
                if (elm.Name == name)
                {
                    return elm;
                }
            }

            return null;
        }

        /// <summary>
        /// 変換要素変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MatrixsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Full rebuild, so the order of _element.Matrixs always follows Matrixs.
            this._element.Matrixs.Clear();
            foreach (MatrixElement elm in this.Matrixs)
            {
                this._element.Matrixs.Add(elm.VmBase);
            }
        }

        /// <summary>
        /// スタイル名の取得
        /// </summary>
        /// <returns></returns>
        public string GetStyle()
        {
            return this._element.GetStyle();
        }

        /// <summary>
        /// スタイルを付ける
        /// </summary>
        /// <param name="name"></param>
        public void AttachStyle(string name)
        {
            this._element.AttachStyle(name);
        }

        /// <summary>
        /// ViewModelから要素を作成します
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static ChildElementBase CreateElement(IBasicViewModel target)
        {
            // Probes run in this order and the first non-null result wins, which matters only for
            // a view model that passes more than one type test; null means no wrapper type
            // applies.
            var canvas = CanvasElement.IsCreate(target);
            if (canvas != null)
            {
                return canvas;
            }

            var image = ImageElement.IsCreate(target);
            if (image != null)
            {
                return image;
            }

            var text = TextElement.IsCreate(target);
            if (text != null)
            {
                return text;
            }

            var child = ChildSceneElement.IsCreate(target);
            if (child != null)
            {
                return child;
            }

            return null;
        }

        /// <summary>
        /// 子要素の取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual ChildElementBase GetChildElement(string name)
        {
            return null;
        }

        /// <summary>
        /// 論理サイズを取得
        /// </summary>
        public Size MyLogicalSize
        {
            get { return this._element.MyLogicalSize; }
        }

        /// <summary>
        /// 良く使うプロパティ
        /// </summary>
        public Size GetLogicalSize(Size canvassize)
        {
            return this._element.GetLogicalSize(canvassize);
        }

        /// <summary>
        /// エフェクト一覧
        /// </summary>
        public ObservableCollection<ElementBase> Effects
        {
            get;
            private set;
        }

        /// <summary>
        /// 変換一覧
        /// </summary>
        public ObservableCollection<MatrixElement> Matrixs
        {
            get;
            private set;
        }

        public double TopPos
        {
            get { return this._element.TopPos; }
            set
            {
                this._element.TopPos = value;
                // The string passed must match the property name exactly, or bindings to this
                // wrapper are not notified.
                this.RaisePropertyChanged("TopPos");
            }
        }

        public double LeftPos
        {
            get { return this._element.LeftPos; }
            set
            {
                this._element.LeftPos = value;
                this.RaisePropertyChanged("LeftPos");
            }
        }

        public double Width
        {
            get { return this._element.Width; }
            set
            {
                this._element.Width = value;
                this.RaisePropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return this._element.Height; }
            set
            {
                this._element.Height = value;
                this.RaisePropertyChanged("Height");
            }
        }

        public AnimationLoopType AnimationLoop
        {
            get { return this._element.AnimationLoop; }
            set
            {
                this._element.AnimationLoop = value;
                this.RaisePropertyChanged("AnimationLoop");
            }
        }

        public int AnimationLoopCount
        {
            get { return this._element.AnimationLoopCount; }
            set
            {
                this._element.AnimationLoopCount = value;
                this.RaisePropertyChanged("AnimationLoopCount");
            }
        }
    }
}
