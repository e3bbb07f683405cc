/*
 * Keeps a local collection of AnimationElement wrappers in step with the "Animations" list on an
 * attached pencil view model. Attach rebuilds the local collection from the model's list, and any
 * later change to the local collection rewrites that list from the wrappers' VmBase values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.AppHandler
{
    public abstract class AnimatedElementBase : ElementBase
    {
        private PencilViewModelBase _pencilvm;
        public ObservableCollection<AnimationElement> Animations;

        protected AnimatedElementBase()
        {
            Animations = new ObservableCollection<AnimationElement>();
            Animations.CollectionChanged += AnimationsCollectionChanged;
        }
        protected override void Attach(IBasicViewModel handler)
        {
            base.Attach(handler);
            _pencilvm = handler as PencilViewModelBase;
            AttachAnimation();
        }
        private void AttachAnimation()
        {
            var animations = _pencilvm.GetPropValue("Animations") as IList;
            if (animations == null) return;
            // Unsubscribing during the rebuild stops each Add from clearing the model list while
            // it is being iterated.
            Animations.CollectionChanged -= AnimationsCollectionChanged;
            CollectionHelper.Disposing(Animations);
            foreach (object anim in animations)
            {
                var vm = anim as IBasicViewModel;
                // Items that are not IBasicViewModel are skipped, so the local collection can be
                // shorter than the model list.
                if (vm == null) continue;
                var ae = new AnimationElement();
                ae.Attach(vm, Context);
                Animations.Add(ae);
            }
            Animations.CollectionChanged += AnimationsCollectionChanged;
        }

        /// <summary>
        /// Linear scan that returns the first element with a matching Name, or null if none
        /// matches.
        /// </summary>
        public AnimationElement GetAnimation(string name)
        {
            foreach (AnimationElement anim in Animations)
            {
                if (anim.Name == name)
                    return anim;
            }
            return null;
        }

        private void AnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var animations = _pencilvm.GetPropValue("Animations") as IList;
            if (animations == null) return;
            // Every kind of change (add, remove, move or reset) leads to the same full refill, in
            // local order.
            animations.Clear();
            foreach (AnimationElement anim in Animations)
                animations.Add(anim.VmBase);
        }
    }
}
