/*
 * Adds before-action and after-action settings for stage elements by forwarding them to a
 * StageHandleViewModelBase, which Attach stores after the base class has attached. Setters write
 * through to the view model and raise PropertyChanged for the property that was set. The durations
 * can be set either as a time value or as a rate, and both forms replace the same underlying
 * parameter.
 */
using System.Collections.Generic;
using System.Windows;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.AppHandler
{
    public abstract class StageChildElementBase : ChildElementBase
    {
        /// <summary>
        /// Null until Attach, or when the handler is not a StageHandleViewModelBase; every member
        /// below dereferences it.
        /// </summary>
        private StageHandleViewModelBase _stageelm = null;

        protected override void Attach(IBasicViewModel handler)
        {
            // The base attach runs first, so the effect and matrix wrappers from ChildElementBase
            // are built before this handler is stored.
            base.Attach(handler);
            this._stageelm = handler as StageHandleViewModelBase;
        }

        /// <summary>
        /// スタイル名の取得
        /// </summary>
        /// <returns></returns>
        public string GetPrevActionStyle()
        {
            return this._stageelm.GetPrevStyle();
        }

        /// <summary>
        /// スタイル名の取得
        /// </summary>
        /// <returns></returns>
        public string GetPostActionStyle()
        {
            return this._stageelm.GetPostStyle();
        }

        /// <summary>
        /// スタイルを付ける
        /// </summary>
        /// <param name="name"></param>
        public void AttachPrevActionStyle(string name)
        {
            this._stageelm.AttachPrevStyle(name);
        }

        /// <summary>
        /// スタイルを付ける
        /// </summary>
        /// <param name="name"></param>
        public void AttachPostActionStyle(string name)
        {
            this._stageelm.AttachPostStyle(name);
        }

        /// <summary>
        /// アクション有
        /// </summary>
        public bool IncludeAction
        {
            get { return this._stageelm.IncludeAction; }
            set
            {
                this._stageelm.IncludeAction = value;
                this.RaisePropertyChanged("IncludeAction");
            }
        }

        /// <summary>
        /// 前アクション区間
        /// </summary>
        public long PrevDuration
        {
            // Reads the TimeValue side of the stored AnimationTimeParameter; a duration that was
            // set as a rate is read back through the same object.
            get { return this._stageelm.PrevDuration.TimeValue; }
            set
            {
                // The long argument picks the long overload of the AnimationTimeParameter
                // constructor. Only "PrevDuration" is raised, so bindings to PrevDurationTimeRate
                // are not told that the shared value changed.
                this._stageelm.PrevDuration = new AnimationTimeParameter(value);
                this.RaisePropertyChanged("PrevDuration");
            }
        }

        /// <summary>
        /// 後アクション区間
        /// </summary>
        public long PostDuration
        {
            get { return this._stageelm.PostDuration.TimeValue; }
            set
            {
                this._stageelm.PostDuration = new AnimationTimeParameter(value);
                this.RaisePropertyChanged("PostDuration");
            }
        }

        /// <summary>
        /// 前アクション区間(割合)
        /// </summary>
        public double PrevDurationTimeRate
        {
            get { return this._stageelm.PrevDuration.TimeRate; }
            set
            {
                // The double argument picks the double overload and replaces the same PrevDuration
                // object that PrevDuration writes.
                this._stageelm.PrevDuration = new AnimationTimeParameter(value);
                this.RaisePropertyChanged("PrevDurationTimeRate");
            }
        }

        /// <summary>
        /// 後アクション区間(割合)
        /// </summary>
        public double PostDurationTimeRate
        {
            get { return this._stageelm.PostDuration.TimeRate; }
            set
            {
                // Same as the before-action rate: replaces PostDuration, and only
                // "PostDurationTimeRate" is raised.
                this._stageelm.PostDuration = new AnimationTimeParameter(value);
                this.RaisePropertyChanged("PostDurationTimeRate");
            }
        }

        /// <summary>
        /// 前アクションループタイプ
        /// </summary>
        public AnimationLoopType PrevAnimationLoop
        {
            get { return this._stageelm.PrevAnimationLoop; }
            set
            {
                this._stageelm.PrevAnimationLoop = value;
                this.RaisePropertyChanged("PrevAnimationLoop");
            }
        }

        /// <summary>
        /// 前アクションループ回数
        /// </summary>
        public int PrevAnimationLoopCount
        {
            get { return this._stageelm.PrevAnimationLoopCount; }
            set
            {
                this._stageelm.PrevAnimationLoopCount = value;
                this.RaisePropertyChanged("PrevAnimationLoopCount");
            }
        }

        /// <summary>
        /// 後アクションループタイプ
        /// </summary>
        public AnimationLoopType PostAnimationLoop
        {
            get { return this._stageelm.PostAnimationLoop; }
            set
            {
                this._stageelm.PostAnimationLoop = value;
                this.RaisePropertyChanged("PostAnimationLoop");
            }
        }

        /// <summary>
        /// 後アクションループ回数
        /// </summary>
        public int PostAnimationLoopCount
        {
            get { return this._stageelm.PostAnimationLoopCount; }
            set
            {
                this._stageelm.PostAnimationLoopCount = value;
                this.RaisePropertyChanged("PostAnimationLoopCount");
            }
        }

        /// <summary>
        /// 前アクションエフェクトコレクション
        /// </summary>
        public System.Collections.Generic.ICollection<PencilViewModelBase> PrevEffects
        {
            // Returned straight from the view model as PencilViewModelBase items, with no
            // ElementBase wrappers like those in Effects and Matrixs.
            get { return this._stageelm.PrevEffects; }
        }

        /// <summary>
        /// 前アクション変換コレクション
        /// </summary>
        public System.Collections.Generic.ICollection<PencilViewModelBase> PrevMatrixs
        {
            get { return this._stageelm.PrevMatrixs; }
        }

        /// <summary>
        /// 後アクションエフェクトコレクション
        /// </summary>
        public System.Collections.Generic.ICollection<PencilViewModelBase> PostEffects
        {
            get { return this._stageelm.PostEffects; }
        }

        /// <summary>
        /// 後アクション変換コレクション
        /// </summary>
        public System.Collections.Generic.ICollection<PencilViewModelBase> PostMatrixs
        {
            get { return this._stageelm.PostMatrixs; }
        }

    }
}
