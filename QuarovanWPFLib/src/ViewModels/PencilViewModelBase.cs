/*
 * Gives view models a common base that reads and writes their own public properties by name
 * through reflection. A string can first be turned into a typed value by the converter type named
 * in the property's ConverterAttribute. Clone and Output each call RecalcLists before handing off
 * to the subclass's CloneBody or OutputBody, so subclasses can rely on that order. GetActualValue
 * forwards a property name to the delegate installed through ActualDelegate. ViewModelHelper
 * repeats the same lookups for any object, adding null-argument checks, success flags, a bulk
 * setter fed from a Hashtable and a by-name method call.
 */
using System;
using System.Reflection;
using System.Windows.Data;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.ViewModels
{
    /// <summary>
    /// Subclasses supply CloneBody, OutputBody, RecalcLists and AttachedModel, and change
    /// notification comes from the Prism NotificationObject base.
    /// </summary>
    public abstract class PencilViewModelBase : NotificationObject
    {
        protected PencilViewModelBase() : base()
        {
        }

        /// <summary>
        /// Stays null until HashKey is first read; after that the same string is returned for the
        /// life of the instance.
        /// </summary>
        private string _hashkey;

        public string HashKey
        {
            get
            {
                if (_hashkey == null)
                {
                    _hashkey = HashKeyGenerator.HashKey();
                }
                return _hashkey;
            }
        }

        /// <summary>
        /// Null until ActualDelegate is set, and while it is null GetActualValue answers null for
        /// every name.
        /// </summary>
        private ActualValueGetterDelegate _actualdelegate;

        /// <summary>
        /// RecalcLists runs before CloneBody so that any lists the subclass derives are current
        /// when it copies itself. Subclasses override only CloneBody, not this order.
        /// </summary>
        public PencilViewModelBase Clone()
        {
            RecalcLists();
            PencilViewModelBase ret = CloneBody();
            return ret;
        }
        protected abstract PencilViewModelBase CloneBody();

        /// <summary>
        /// Null in the base, meaning no child view models; container subclasses override it with
        /// their own collection.
        /// </summary>
        public virtual System.Collections.ObjectModel.ObservableCollection<PencilViewModelBase> ViewModels
        {
            get { return null; }
        }

        /// <summary>
        /// Same order as Clone: RecalcLists runs first, then OutputBody receives dest and xmldoc as
        /// given.
        /// </summary>
        public void Output(IXPathNavigable dest, XmlDocument xmldoc)
        {
            RecalcLists();
            OutputBody(dest, xmldoc);
        }
        protected abstract void OutputBody(IXPathNavigable dest, XmlDocument xmldoc);

        public abstract void RecalcLists();

        public object GetActualValue(string propname)
        {
            if (_actualdelegate == null) {
                return null;
            }
            return this._actualdelegate(propname);
        }

        /// <summary>
        /// Looks the name up on the runtime type, so properties declared by subclasses are found.
        /// An unknown name gives null, which callers cannot tell apart from a property whose value
        /// is null.
        /// </summary>
        public object GetPropValue(string propname)
        {
            PropertyInfo prop = this.GetType().GetProperty(propname);
            if (prop == null)
            {
                return null;
            }
            return prop.GetValue(this, null);
        }

        public Type GetPropType(string propname)
        {
            PropertyInfo prop = this.GetType().GetProperty(propname);
            if (prop == null)
            {
                return null;
            }
            return prop.PropertyType;
        }

        /// <summary>
        /// An unknown name is ignored with no signal. A value of the wrong type makes
        /// PropertyInfo.SetValue throw ArgumentException.
        /// </summary>
        public void SetPropValue(string propname, object value)
        {
            PropertyInfo prop = this.GetType().GetProperty(propname);
            if (prop == null)
            {
                return;

            }
            prop.SetValue(this, value, null);
        }
        /// <summary>
        /// Sets a property from a string. If the property carries a ConverterAttribute, a new
        /// converter of that type first converts the string with the invariant culture; otherwise
        /// the string itself is assigned, which suits only properties that accept a string.
        /// Example: SetPropValueConvert("Active", "true") on an AnimationViewModelBase assigns
        /// whatever BoolConverter.Convert returns for "true".
        /// </summary>
        public void SetPropValueConvert(string propname, string value)
        {
            Object obj = value;
            PropertyInfo prop = this.GetType().GetProperty(propname);
            if (prop == null)
            {
                return;
            }

            // Only the first attribute is used, and inherited attributes are not looked at because
            // inherit is false.
            object[] attrs = prop.GetCustomAttributes(typeof(ConverterAttribute), false);
            if (attrs.Length > 0) {
                ConverterAttribute attr = attrs[0] as ConverterAttribute;
                if (attr != null) {
                    // A fresh converter is created on each call. If the named type is not an
                    // IValueConverter, the cast yields null and the raw string is assigned.
                    IValueConverter cnv = Activator.CreateInstance(attr.Converter) as IValueConverter;
                    if (cnv != null) {
                        obj = cnv.Convert(value, typeof(Object), null, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            prop.SetValue(this, obj, null);
        }
        /// <summary>
        /// Returns a new converter instance, or null when the property is unknown, has no
        /// ConverterAttribute, or names a type that is not an IValueConverter.
        /// </summary>
        public IValueConverter GetPropConverter(string propname)
        {
            PropertyInfo prop = this.GetType().GetProperty(propname);
            if (prop == null)
            {
                return null;
            }
            object[] attrs = prop.GetCustomAttributes(typeof(ConverterAttribute), false);
            if (attrs.Length < 1) {
                return null;
            }
            ConverterAttribute attr = attrs[0] as ConverterAttribute;
            if (attr == null)
            {
                return null;
            }
            IValueConverter cnv = Activator.CreateInstance(attr.Converter) as IValueConverter;
            return cnv;
        }

        /// <summary>
        /// Virtual so subclasses can intercept assignment; the base setter stores the delegate and
        /// raises change notification for ActualDelegate.
        /// </summary>
        public virtual ActualValueGetterDelegate ActualDelegate {
            get { return _actualdelegate; }
            set {
                _actualdelegate = value;
                RaisePropertyChanged("ActualDelegate");
            }
        }

        public abstract object AttachedModel
        {
            get;
        }
        
        protected void OnPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns the Confirmed flag that the callback writes into ret. The answer is reflected
        /// only when the request's handler invokes the callback before Raise returns; if it is
        /// invoked later, false is returned.
        /// </summary>
        [CLSCompliant(false)]
        protected bool RaiseRequest(InteractionRequest<Confirmation> request, Object target)
        {
            bool ret = false;
            request.Raise(new Confirmation { Content = target }, reg => { ret = reg.Confirmed; });
            return ret;
        }

    }

    /// <summary>
    /// Static counterparts of the PencilViewModelBase reflection helpers that work on any object.
    /// Most of them reject a null target or name with a BasicException carrying NullParameter
    /// before any reflection runs.
    /// </summary>
    public static class ViewModelHelper
    {
        public static object GetPropValue(object target, string propname)
        {
            if (target == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "target", typeof(ViewModelHelper));
            }
            if (propname == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "propname", typeof(ViewModelHelper));
            }
            PropertyInfo prop = target.GetType().GetProperty(propname);
            if (prop == null)
            {
                return null;
            }

            return prop.GetValue(target, null);
        }

        public static Type GetPropType(object target, string propname)
        {
            if (target == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "target", typeof(ViewModelHelper));
            }
            if (propname == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "propname", typeof(ViewModelHelper));
            }
            PropertyInfo prop = target.GetType().GetProperty(propname);
            if (prop == null)
            {
                return null;
            }
            return prop.PropertyType;
        }

        /// <summary>
        /// Returns false for an unknown property name instead of ignoring it silently, so callers
        /// can detect misses.
        /// </summary>
        public static bool SetPropValue(object target, string propname, object value)
        {
            if (target == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "target", typeof(ViewModelHelper));
            }
            if (propname == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "propname", typeof(ViewModelHelper));
            }
            PropertyInfo prop = target.GetType().GetProperty(propname);
            if (prop == null)
            {
                return false;
            }
            prop.SetValue(target, value, null);
            return true;
        }
        public static bool SetPropValueConvert(object target, string propname, string value)
        {
            if (target == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "target", typeof(ViewModelHelper));
            }
            if (propname == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "propname", typeof(ViewModelHelper));
            }

            Object obj = value;
            PropertyInfo prop = target.GetType().GetProperty(propname);
            if (prop == null)
            {
                return false;
            }

            object[] attrs = prop.GetCustomAttributes(typeof(ConverterAttribute), false);
            if (attrs.Length > 0)
            {
                ConverterAttribute attr = attrs[0] as ConverterAttribute;
                if (attr != null)
                {
                    IValueConverter cnv = Activator.CreateInstance(attr.Converter) as IValueConverter;
                    if (cnv != null)
                    {
                        obj = cnv.Convert(value, typeof(Object), null, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            prop.SetValue(target, obj, null);
            return true;
        }
        /// <summary>
        /// Same lookup as PencilViewModelBase.GetPropConverter but on the given object's runtime
        /// type; each call creates a new converter.
        /// </summary>
        public static IValueConverter GetPropConverter(object target, string propname)
        {
            PropertyInfo prop = target.GetType().GetProperty(propname);
            if (prop == null)
            {
                return null;
            }
            object[] attrs = prop.GetCustomAttributes(typeof(ConverterAttribute), false);
            if (attrs.Length < 1)
            {
                return null;
            }
            ConverterAttribute attr = attrs[0] as ConverterAttribute;
            if (attr == null)
            {
                return null;
            }
            IValueConverter cnv = Activator.CreateInstance(attr.Converter) as IValueConverter;
            return cnv;
        }
        /// <summary>
        /// Applies each table entry as a property assignment: keys name properties, and values are
        /// converted through the property's converter when it has one. Entries with null, empty or
        /// non-string keys are skipped. Unknown names are dropped because the SetPropValue result
        /// is ignored. Hashtable order is unspecified, so the assignments must not depend on each
        /// other's order.
        /// </summary>
        public static void SetPropHashs(object target, System.Collections.Hashtable hash)
        {
            foreach (System.Collections.DictionaryEntry entry in hash)
            {

                string prop = entry.Key as string;
                // A non-string value becomes null here and reaches the converter, or the property,
                // as null.
                string value = entry.Value as string;
                if (!string.IsNullOrEmpty(prop))
                {
                    IValueConverter cnv = GetPropConverter(target, prop);
                    object obj = value;
                    if (cnv != null)
                    {
                        obj = cnv.Convert(value, typeof(Object), null, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    SetPropValue(target, prop, obj);
                }
            }
        }
        /// <summary>
        /// Calls a public method by name with the given arguments and returns its result; a missing
        /// method or a void method yields null. If the name is overloaded, Type.GetMethod throws
        /// AmbiguousMatchException.
        /// </summary>
        public static object ExecuteMethod(object target, string methodname, object[] args)
        {
            if (target == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "target", typeof(ViewModelHelper));
            }
            if (methodname == null)
            {
                throw new BasicException(BasicErrorCode.NullParameter, "methodname", typeof(ViewModelHelper));
            }
            MethodInfo mtd = target.GetType().GetMethod(methodname);
            if (mtd == null)
            {
                return null;
            }
            return mtd.Invoke(target, args);
        }
    }
}
