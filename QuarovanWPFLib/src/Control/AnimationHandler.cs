/*
 * Manages the animations of one control. It turns view models into animation actions and keeps,
 * for each animated property name, a controller that computes that property's value at a given
 * time. The list overloads of AddAnimation create actions through the static ObjectCreateDelegate
 * and store them in _animationhash under each model's HashKey. They then route each action,
 * through the parent's GetAnimationTarget, to the target control, whose handler files it in
 * _animationdatahash. A handler can therefore own actions that live in another handler's
 * controllers, and each action keeps TargetHandler and TargetAttachedName so that removal and
 * Dispose can detach it before disposing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control
{
    public class AnimationHandler : IDisposable
    {
        /// <summary>
        /// Shared by every handler and maps a leaf view model to a new action. It must be set
        /// before either list or collection overload of AddAnimation runs, or that call throws a
        /// Null BasicException.
        /// </summary>
        public static AnimationCreateDelegate ObjectCreateDelegate { get; set; }

        private IBasicChildControl _parent;
        /// <summary>
        /// Actions this handler created, keyed by view model HashKey. An action stored here may sit
        /// in another handler's controller.
        /// </summary>
        private Hashtable _animationhash;
        /// <summary>
        /// Maps a property or attached name to the AnimationControler that holds the actions aimed
        /// at this handler's parent, including actions that other handlers created.
        /// </summary>
        private Hashtable _animationdatahash;
        
        public AnimationHandler(IBasicChildControl parent)
        {
            _parent = parent;
            _animationhash = new Hashtable(11);
            _animationdatahash = new Hashtable(11);

            MyStage = PlayStage.Normal;
        }

        ~AnimationHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path does nothing, because both tables hold only managed objects.
            // Controllers are cleared first, then owned actions are detached from whichever
            // other handler holds them and disposed.
            if (disposing)
            {
                if (_animationdatahash != null)
                {
                    foreach (DictionaryEntry entry in _animationdatahash)
                    {
                        AnimationControler controler = entry.Value as AnimationControler;
                        if (controler != null)
                        {
                            controler.Clear();
                        }
                    }
                    _animationdatahash.Clear();
                    _animationdatahash = null;
                }

                if (_animationhash != null)
                {
                    foreach (DictionaryEntry entry in _animationhash)
                    {
                        AnimationAction action = entry.Value as AnimationAction;
                        if (action != null)
                        {
                            // Actions aimed at this handler need no detaching, because its own
                            // controllers were cleared and dropped just above.
                            if (action.TargetHandler != null && !object.ReferenceEquals(action.TargetHandler, this))
                            {
                                action.TargetHandler.RemoveAnimation(action.TargetAttachedName, action);
                            }
                            action.Dispose();
                        }
                    }
                    _animationhash.Clear();
                    _animationhash = null;
                }
            }
        }
        
        public PlayStage MyStage { get; set; }

        public object GetAnimateValue(DependencyProperty dp, long time)
        {
            if (dp == null)
            {
                throw new BasicException(BasicErrorCode.Null, "dp", GetType());
            }
            // A Hashtable lookup with an unknown key yields null, so an unanimated property falls
            // back to the parent's current value. Otherwise the controller derives the value at
            // time from that base value.
            AnimationControler controler = _animationdatahash[dp.Name] as AnimationControler;
            if (controler == null)
            {
                return _parent.GetValue(dp);
            }
            return controler.GetValue(_parent.GetValue(dp), time);
        }

        public AnimationControler GetControler(string name)
        {
            return _animationdatahash[name] as AnimationControler;
        }

        public void AddAnimation(string name, AnimationAction add)
        {
            AnimationControler controler = null;
            // The first action for a name creates its controller, bound to this handler's parent.
            // Later actions for the same name join that controller.
            if (!_animationdatahash.Contains(name))
            {
                controler = new AnimationControler();
                controler.Parent = _parent;
                _animationdatahash.Add(name, controler);
            }
            else
            {
                controler = _animationdatahash[name] as AnimationControler;
                if (controler == null)
                {
                    // The name is present but maps to something other than a controller.
                    throw new BasicException(BasicErrorCode.TypeMismatch, "Target Object is not AnimationControler :" + _animationdatahash[name].GetType().FullName, GetType());
                }
            }
            // These back-references let RemoveAnimation and Dispose find the controller that holds
            // the action later.
            add.TargetHandler = this;
            add.TargetAttachedName = name;
            controler.Add(add);
        }

        private void AddAnimation(AnimationAction a)
        {
            IBasicChildControl target;
            // The parent resolves the action's TargetName into the control to animate and the name
            // to file it under there. An unresolved target throws BindingFailed.
            string name = _parent.GetAnimationTarget(a.TargetName, out target);
            if (target == null)
            {
                throw new BasicException(BasicErrorCode.BindingFailed, name, GetType());
            }
            target.AddAnimation(name, a);
        }
        
        public void RemoveAnimation(string name, AnimationAction remove)
        {
            // This handler has already been disposed and its controllers are gone, so only the
            // action's back-reference is cleared. This path is reached when another handler
            // detaches its actions after this one was disposed.
            if (_animationdatahash == null)
            {
                remove.TargetHandler = null;
                return;
            }
            AnimationControler controler = _animationdatahash[name] as AnimationControler;
            // An unknown name throws here, while GetAnimateValue and GetNearestTriggerTime treat
            // it as "no animation".
            if (controler == null)
            {
                throw new BasicException(BasicErrorCode.BindingFailed, name, GetType());
            }
            controler.Remove(remove);
            remove.TargetHandler = null;
        }

        private void RemoveAnimation(AnimationAction remove)
        {
            // The finally disposes the action even when detaching it throws.
            try
            {
                if (remove.TargetHandler != null)
                {
                    remove.TargetHandler.RemoveAnimation(remove.TargetAttachedName, remove);
                }
            }
            finally
            {
                remove.Dispose();
            }
        }

        public string GetAnimationTarget(string name, out IBasicChildControl target)
        {            
            return _parent.GetAnimationTarget(name, out target);
        }

        #region Reflection

        /// <summary>
        /// Detaches and disposes every owned action, empties the table, then builds new actions
        /// from list. A CommonException raised for one entry is reported and the loop moves on.
        /// </summary>
        public void Recreate(IList list)
        {
            // RemoveAnimation(action) does not touch _animationhash, so the enumeration stays
            // valid, and the table is cleared only after the loop.
            foreach (object o in _animationhash)
            {
                try
                {
                    DictionaryEntry entry = (DictionaryEntry)o;
                    AnimationAction action = entry.Value as AnimationAction;
                    if (action != null)
                    {
                        RemoveAnimation(action);
                    }
                    else
                    {
                        throw new BasicException(BasicErrorCode.TypeMismatch, "Target Object is not AnimationAction :" + o.GetType().FullName, GetType());
                    }
                }
                catch (CommonException ce)
                {
                    ce.Report();
                }
            }
            _animationhash.Clear();

            AddAnimation(list);
        }

        /// <summary>
        /// Walks the view model tree depth first: a model with child ViewModels gets no action of
        /// its own, and its children are processed instead. For example, a group holding two leaf
        /// models yields two actions, keyed by the two leaves' HashKeys. Each leaf's action is
        /// given its parent and initialized before it is stored and routed.
        /// </summary>
        public void AddAnimation(IList list)
        {
            if (list == null)
            {
                return;
            }
            if (ObjectCreateDelegate == null)
            {
                throw new BasicException(BasicErrorCode.Null, "ObjectCreateDelegate", GetType());
            }
            foreach (object o in list)
            {
                try
                {
                    PencilViewModelBase model = o as PencilViewModelBase;
                    if (model != null)
                    {
                        if (model.ViewModels != null)
                        {
                            AddAnimation((IList)model.ViewModels);
                        }
                        else
                        {
                            AnimationAction action = ObjectCreateDelegate(model);
                            action.Parent = _parent;
                            action.Initialize(model);
                            // Hashtable.Add throws ArgumentException on a duplicate HashKey, and
                            // that is not a CommonException, so it ends the whole call instead of
                            // being reported.
                            _animationhash.Add(model.HashKey, action);
                            // The action is already recorded in the table when routing runs, so a
                            // routing failure is reported while the entry stays.
                            AddAnimation(action);
                        }
                    }
                    else
                    {
                        throw new BasicException(BasicErrorCode.TypeMismatch, "Target List Element is not IBasicViewModel :" + o.GetType().FullName, GetType());
                    }
                }
                catch (CommonException ce)
                {
                    ce.Report();
                }
            }
        }

        /// <summary>
        /// Takes the same steps as the IList overload for a typed collection. Child ViewModels
        /// still go through the IList overload.
        /// </summary>
        public void AddAnimation(ICollection<PencilViewModelBase> collection)
        {
            if (collection == null)
            {
                return;
            }
            if (ObjectCreateDelegate == null)
            {
                throw new BasicException(BasicErrorCode.Null, "ObjectCreateDelegate", GetType());
            }
            foreach (PencilViewModelBase model in collection)
            {
                try
                {
                    if (model.ViewModels != null)
                    {
                        AddAnimation((IList)model.ViewModels);
                    }
                    else
                    {
                        AnimationAction action = ObjectCreateDelegate(model);
                        action.Parent = _parent;
                        action.Initialize(model);
                        _animationhash.Add(model.HashKey, action);
                        AddAnimation(action);
                    }
                }
                catch (CommonException ce)
                {
                    ce.Report();
                }
            }
        }

        /// <summary>
        /// Mirrors AddAnimation(IList): groups recurse into their children. A leaf whose HashKey is
        /// not in the table is skipped, because the Hashtable indexer returns null for missing
        /// keys.
        /// </summary>
        public void RemoveAnimation(IList list)
        {
            if (list == null)
            {
                return;
            }
            foreach (object o in list)
            {
                try
                {
                    IBasicViewModel model = o as IBasicViewModel;
                    if (model != null)
                    {
                        if (model.ViewModels != null)
                        {
                            RemoveAnimation((IList)model.ViewModels);
                        }
                        else if (_animationhash[model.HashKey] != null)
                        {
                            AnimationAction action = _animationhash[model.HashKey] as AnimationAction;
                            // The entry leaves the table before the action is detached from its
                            // target and disposed.
                            _animationhash.Remove(model.HashKey);
                            if (action != null)
                            {
                                RemoveAnimation(action);
                            }
                            else
                            {
                                throw new BasicException(BasicErrorCode.TypeMismatch, "Target Object is not AnimationAction :" + _animationhash[model.HashKey].GetType().FullName, GetType());
                            }
                        }
                    }
                    else
                    {
                        throw new BasicException(BasicErrorCode.TypeMismatch, "List Element is not IBasicViewModel :" + o.GetType().FullName, GetType());
                    }
                }
                catch (CommonException ce)
                {
                    ce.Report();
                }
            }
        }

        /// <summary>
        /// Typed twin of the IList overload. Nested ViewModels are handed to the IList overload.
        /// </summary>
        public void RemoveAnimation(ICollection<PencilViewModelBase> collection)
        {
            if (collection == null)
            {
                return;
            }
            foreach (PencilViewModelBase model in collection)
            {
                try
                {
                    if (model.ViewModels != null)
                    {
                        RemoveAnimation((IList)model.ViewModels);
                    }
                    else if (_animationhash[model.HashKey] != null)
                    {
                        AnimationAction action = _animationhash[model.HashKey] as AnimationAction;
                        // The entry is removed first, so a later pass over the same model finds
                        // nothing and skips it.
                        _animationhash.Remove(model.HashKey);
                        if (action != null)
                        {
                            RemoveAnimation(action);
                        }
                        else
                        {
                            throw new BasicException(BasicErrorCode.TypeMismatch, "Target Object is not AnimationAction :" + _animationhash[model.HashKey].GetType().FullName, GetType());
                        }
                    }
                }
                catch (CommonException ce)
                {
                    ce.Report();
                }
            }
        }
        #endregion

        public long GetNearestTriggerTime(DependencyProperty dp, long time)
        {
            // dp must not be null, since its Name is read directly.
            return GetNearestTriggerTime(dp.Name, time);
        }

        public long GetNearestTriggerTime(string name, long time)
        {
            // With no controller for the name the result is 0. Otherwise the controller picks the
            // trigger time nearest to time.
            AnimationControler controler = _animationdatahash[name] as AnimationControler;
            if (controler == null)
            {
                return 0;
            }
            return controler.GetNearestTriggerTime(time);
        }
    }
}
