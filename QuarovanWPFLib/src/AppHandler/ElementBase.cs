/*
 * Base for wrappers around one project view model. Attach stores the view model and the owning
 * ContextRoot and subscribes to the view model's PropertyChanged; each change is re-raised under
 * the same name and then passed to the BasePropertyChanged hook for derived classes. Property
 * access goes to the view model by name, and the Create helpers forward to the owning context.
 * Dispose unsubscribes and drops the view model reference.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.Common;
using System.ComponentModel;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.AppHandler
{
    /// <summary>
    /// 各種要素がViewModelを保つための基本クラス
    /// </summary>
    public abstract class ElementBase : NotificationObject, IDisposable
    {
        /// <summary>
        /// 内部で利用するハンドラを取得する
        /// </summary>
        public PencilViewModelBase VmBase
        {
            // Set only through Attach and cleared by Dispose; Name and the by-target accessors
            // dereference it, so they throw before Attach and after Dispose.
            get;
            private set;
        }

        /// <summary>
        /// 要素保持オブジェクトを取得する
        /// </summary>
        public ContextRoot Context
        {
            // Set only by the public Attach and not cleared by Dispose; the Create helpers below
            // throw NullReferenceException while it is null.
            get;
            private set;
        }

        /// <summary>
        /// 名前
        /// </summary>
        public string Name
        {
            // Stored under the view model's ObjectName property; a value that is not a string
            // reads back as null because of the as cast.
            get { return VmBase.GetPropValue("ObjectName") as string; }
            set{ VmBase.SetPropValue("ObjectName", value); RaisePropertyChanged("Name"); }
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        protected ElementBase()
        {
        }

        #region Dispose処理
        /// <summary>
        /// ファイナライザ
        /// </summary>
        ~ElementBase()
        {
            // Dispose(false) does nothing here, since only the disposing branch has work.
            Dispose(false);
        }

        /// <summary>
        /// 後始末を行う。
        /// </summary>
        public void Dispose() 
        { 
            Dispose(true);
            // finalizerを動かさない
            GC.SuppressFinalize(this);
        } 

        /// <summary>
        /// 派生クラスで後始末を行う
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            if (disposing)
            {
                // マネージドなものの開放
                if (VmBase != null)
                {
                    // Unsubscribing first stops later view model changes from reaching this
                    // element; Context is kept.
                    VmBase.PropertyChanged -= VmBasePropertyChanged;
                    VmBase = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// 内部表現をセットして管理対象に置く
        /// </summary>
        /// <param name="handler">内部表現オブジェクト</param>
        /// <param name="parent">要素保持オブジェクト</param>
        public void Attach(IBasicViewModel handler, ContextRoot parent)
        {
            // Null is rejected before Context is set, so a failed call leaves the element
            // unchanged.
            if (handler == null)
            {
                throw new BasicException(BasicErrorCode.InvalidArgument, "handler", GetType());
            }
            Context = parent;
            // Context is assigned before the virtual overload runs, so derived overrides can
            // already use it.
            Attach(handler);
        }

        /// <summary>
        /// 内部表現をセットして管理対象に置く
        /// </summary>
        /// <param name="handler">内部表現オブジェクト</param>
        protected virtual void Attach(IBasicViewModel handler)
        {
            // handler must be a PencilViewModelBase; otherwise the cast gives null and the
            // subscription below throws NullReferenceException.
            VmBase = handler as PencilViewModelBase;
            // 値更新反映ハンドラ
            VmBase.PropertyChanged += VmBasePropertyChanged;
        }

        /// <summary>
        /// 内部表現VMの値が変わった時呼ばれるイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VmBasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Listeners of this element get the same property name first, and derived classes then
            // react through the hook.
            RaisePropertyChanged(e.PropertyName);
            BasePropertyChanged(e);
        }

        /// <summary>
        /// 基本内部REPのプロパティが変わったときに呼び出されるように設計された関数
        /// </summary>
        /// <param name="e">更新されたプロパティ名</param>
        protected virtual void BasePropertyChanged(PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 指定されたプロパティを値を取得する
        /// </summary>
        /// <param name="prop">取得するプロパティ</param>
        /// <returns>取得した値(boxed)</returns>
        public object GetPropValueByTarget(string prop)
        {
            return ViewModelHelper.GetPropValue(VmBase, prop);
        }

        /// <summary>
        /// 指定されたプロパティに値をセットする
        /// </summary>
        /// <param name="prop">プロパティ</param>
        /// <param name="value">値</param>
        public void SetPropValueByTarget(string prop, object value)
        {
            // Raises nothing itself; listeners hear of the change only if the view model raises
            // PropertyChanged, which VmBasePropertyChanged forwards.
            ViewModelHelper.SetPropValue(VmBase, prop, value);
        }

        /// <summary>
        /// アニメーションオブジェクトの生成
        /// </summary>
        /// <param name="type">生成したいアニメーションのタイプ</param>
        /// <returns></returns>
        public AnimationElement CreateAnimation(Type type)
        {
            // Each Create helper passes straight to Context, so results come from the owning
            // ContextRoot and its handler.
            return Context.CreateAnimation(type);
        }

        /// <summary>
        /// トランジションオブジェクトの生成
        /// </summary>
        /// <param name="key">トランジションのキーワード</param>
        /// <returns></returns>
        public TransitionElement CreateTransition(string key)
        {
            return Context.CreateTransition(key);
        }

        /// <summary>
        /// トランジションパックの生成
        /// </summary>
        /// <param name="key">トランジションパックキー</param>
        /// <returns></returns>
        public TransitionPackElement CreateTransitionPack(string key)
        {
            return Context.CreateTransitionPack(key);
        }

        /// <summary>
        /// 指定されたキーで生成を行う
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns></returns>
        public IBasicViewModel CreateStockObject(string name)
        {
            return Context.CreateStockObject(name);
        }

        /// <summary>
        /// テンプレートよりキャンバスを生成する
        /// </summary>
        /// <param name="name">型の名前</param>
        /// <returns>成功時、生成された要素、失敗時null</returns>
        public CanvasElement CreateCanvasFromTemplate(string name)
        {
            return Context.CreateCanvasFromTemplate(name);
        }
    }
}
