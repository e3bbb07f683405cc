/*
 * Base for model elements read from and written to XML, keeping each element's data as a list of
 * named attributes that share one style resource collection. Parse records the element name,
 * copies XML attributes into matching registered attributes or new ones, and dispatches child
 * elements to Add<Name> methods found by reflection. It then resolves Style versus PencilStyle and
 * calls the subclass's AttachStyle. Output writes an element named after the runtime class,
 * containing only the explicitly defined string attributes and the attached styles. ValidCheck
 * runs the validators registered with attributes and gathers failures into a list instead of
 * stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    /// <summary>
    /// Pairs one attribute with the validator that ValidCheckImplement runs on it.
    /// </summary>
    public class ValidChecker
    {
        public ValidChecker(IAttribute target, IValidator checker)
        {
            TargetAttribute = target;
            Checker = checker;
        }
        public IAttribute TargetAttribute { get; private set; }
        public IValidator Checker { get; private set; }
    }

    public abstract class XmlHandleModel
    {
        protected XmlHandleModel()
        {
            // The lists must exist before the two style attributes are created, because the Create
            // helpers add to Attributes and hand StyleResource to each new attribute.
            Attributes = new List<IAttribute>();
            ValidChecker = new List<ValidChecker>();
            StyleResource = new List<OuterResource>();
            ElementType = "";
            // Style and PencilStyle are two XML spellings of one setting; ParseFinished folds
            // Style into PencilStyle.
            _style = CreateStringAttribute("Style", string.Empty);
            _pencilstyle = CreateStringAttribute("PencilStyle", string.Empty);
        }

        protected IAttribute CreateValueAttribute(string name, double val)
        {
            // Every attribute receives the same StyleResource instance, so styles attached later
            // change its fallback values.
            IAttribute retval = new BasicAttribute(name, StyleResource);
            retval.SetDefaultValue(val);
            Attributes.Add(retval);
            return retval;
        }

        protected IAttribute CreateStringAttribute(string name, string val)
        {
            IAttribute retval = new BasicAttribute(name, StyleResource);
            retval.SetDefaultString(val);
            Attributes.Add(retval);

            return retval;
        }

        protected IAttribute CreateObjectAttribute(string name, IValueConverter conv, Type type, object val)
        {
            IAttribute retval = new BasicAttribute(name, conv, type, StyleResource);
            retval.SetDefaultObject(val);
            Attributes.Add(retval);

            return retval;
        }

        protected IAttribute CreateObjectBaseAttribute(string name, object val)
        {
            IAttribute retval = new ObjectAttribute(name, StyleResource);

            retval.SetDefaultObject(val);

            Attributes.Add(retval);

            return retval;
        }

        /// <summary>
        /// Also registers the attribute together with its validator so that ValidCheck tests it.
        /// </summary>
        protected IAttribute CreateValueAttribute(string name, double val, IValidator valid)
        {
            IAttribute target = CreateValueAttribute(name, val);

            ValidChecker checker = new ValidChecker(target, valid);
            ValidChecker.Add(checker);

            return target;
        }

        protected IAttribute CreateStringAttribute(string name, string val, IValidator valid)
        {
            IAttribute target = CreateStringAttribute(name, val);

            ValidChecker checker = new ValidChecker(target, valid);
            ValidChecker.Add(checker);

            return target;
        }

        protected IAttribute CreateObjectAttribute(string name, IValueConverter conv, Type type, object val, IValidator valid)
        {
            IAttribute target = CreateObjectAttribute(name, conv, type, val);

            ValidChecker checker = new ValidChecker(target, valid);
            ValidChecker.Add(checker);

            return target;
        }

        protected IAttribute CreateObjectBaseAttribute(string name, object val, IValidator valid)
        {
            IAttribute target = CreateObjectBaseAttribute(name, val);

            ValidChecker checker = new ValidChecker(target, valid);
            ValidChecker.Add(checker);

            return target;
        }

        public IAttribute PickAttribute(string name)
        {
            // Returns the first attribute with the name, or null. If two attributes share a name,
            // only the first one registered is ever found.
            foreach (IAttribute rec in from t in Attributes where t.Name == name select t)
            {
                return rec;
            }
            return null;
        }

        public IAttribute GetAttribute(string name, string def)
        {
            foreach (IAttribute rec in from t in Attributes where t.Name == name select t)
            {
                return rec;
            }

            // A missing attribute is created with def as an explicit value, so it counts as
            // defined and is written by Output.
            IAttribute retval = new BasicAttribute(name, StyleResource);

            retval.TargetString = def;
            Attributes.Add(retval);

            return retval;
        }

        public void UnDefine(string name)
        {
            IAttribute target = PickAttribute(name);
            if (target == null)
                return;
            target.Undefine();

        }

        /// <summary>
        /// The order matters: ParseFinished relies on the attributes already being parsed to
        /// resolve the style. Parse itself never calls StyleChanged; ActivateStyle or the Style and
        /// PencilStyle setters do.
        /// </summary>
        public void Parse(IXPathNavigable attach)
        {
            if (attach == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "attach", GetType());

            XPathNavigator node = attach.CreateNavigator();

            ElementType = node.LocalName;

            ParseAttribute(attach);
            ParseElement(attach);

            ParseFinished();
        }

        public virtual void Output(IXPathNavigable dest, XmlDocument xmldoc)
        {
            if (dest == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "dest", GetType());

            if (xmldoc == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "xmldoc", GetType());

            XPathNavigator writenode = dest.CreateNavigator();

            // The element is named after the runtime class, for example Audio, not after the
            // ElementType read by Parse. It is filled while detached and only then appended to
            // dest.
            XPathNavigator node = xmldoc.CreateElement(GetType().Name).CreateNavigator();

            OutputAttribute(node, xmldoc);
            OutputElement(node, xmldoc);

            writenode.AppendChild(node);
        }

        protected virtual void ParseFinished()
        {
            // Defining both in one element throws AlreadyExists. A lone Style is moved into
            // PencilStyle and undefined, so Output writes it only as PencilStyle.
            if (_style.IsDefined && _pencilstyle.IsDefined)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.AlreadyExists, "Can't Multiplex Define Style / PencilStyle ", GetType());


            if (this._style.IsDefined)
            {
                this._pencilstyle.TargetString = _style.TargetString;
                this._style.Undefine();
            }

            AttachStyle();
        }

        /// <summary>
        /// Copies the unnamespaced XML attributes onto same-named public properties of any object.
        /// Only properties marked with ConverterAttribute are set; other properties with a matching
        /// name are ignored.
        /// </summary>
        protected void SetAttribute(object target, IXPathNavigable attach)
        {
            if (attach == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "attach", GetType());
            if (target == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "target", GetType());

            XPathNavigator node = attach.CreateNavigator();

            if (node.MoveToFirstAttribute() == false)
                return;

            do
            {
                if (string.IsNullOrEmpty(node.NamespaceURI))
                {
                    // GetProperty returns null for an XML attribute with no matching property;
                    // such attributes are skipped.
                    PropertyInfo check22 = target.GetType().GetProperty(node.LocalName);
                    if (check22 == null)
                        continue;

                    object[] attrs = check22.GetCustomAttributes(typeof(ConverterAttribute), false);

                    if (attrs.Length > 0)
                    {
                        // The converter type is instantiated through its parameterless constructor
                        // and converts the attribute text into the property value.
                        object obj = (attrs[0] as ConverterAttribute).Converter.InvokeMember("", BindingFlags.CreateInstance, null, null, null);
                        IValueConverter conv = obj as IValueConverter;

                        object value = conv.Convert(node.Value, typeof(object), null, CultureInfo.InvariantCulture);

                        check22.SetValue(target, value, null);
                    }
                }

            } while (node.MoveToNextAttribute());
        }


        protected virtual void ParseAttribute(IXPathNavigable attach)
        {
            if (attach == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "attach", GetType());

            XPathNavigator node = attach.CreateNavigator();

            if (node.MoveToFirstAttribute() == false)
                return;

            do
            {
                if (string.IsNullOrEmpty(node.NamespaceURI))
                {
                    // A known attribute receives the raw text through TargetString and becomes
                    // defined; for an ObjectAttribute that setter throws. An unknown name becomes
                    // a new BasicAttribute with no converter, so it is kept and written back by
                    // Output.
                    IAttribute targetrec = PickAttribute(node.LocalName);

                    if (targetrec == null)
                    {
                        BasicAttribute newrec = new BasicAttribute(node, StyleResource);
                        Attributes.Add(newrec);
                    }
                    else
                    {
                        targetrec.TargetString = node.Value;
                    }
                }

            } while (node.MoveToNextAttribute());
        }

        protected virtual void ParseElement(IXPathNavigable attach)
        {
            if (attach == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "attach", GetType());

            XPathNavigator node = attach.CreateNavigator();

            // Content collects the Value of every non-element child, such as text, in document
            // order.
            Content = "";

            if (node.MoveToFirstChild() == false)
                return;

            do
            {
                if (node.NodeType == XPathNodeType.Element)
                {
                    Type target = GetType();

                    IAttribute targetrec = PickAttribute(node.LocalName);

                    // A child element <Foo.Bar> is dispatched to a public method AddFoo_Bar that
                    // takes the navigator. Without such a method, a child named like a registered
                    // attribute goes to the CreateObjectBaseAttribute hook, and any other element
                    // is ignored.
                    string methodname = "Add" + node.LocalName;
                    methodname = methodname.Replace('.', '_');

                    MethodInfo callback = target.GetMethod(methodname);

                    if (callback != null)
                    {
                        // The callback receives the same navigator the loop advances. If the
                        // callback moves it, MoveToNext continues from the new position.
                        object[] parameters = new object[] { node };

                        callback.Invoke(this, parameters);
                    }
                    else if (targetrec != null)
                        CreateObjectBaseAttribute(node);
                }
                else
                    Content += node.Value;

            } while (node.MoveToNext());
        }

        /// <summary>
        /// Does nothing here, so such child elements are dropped unless a subclass overrides this
        /// method.
        /// </summary>
        protected virtual void CreateObjectBaseAttribute(IXPathNavigable attach)
        {
        }

        protected virtual void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc)
        {
            XPathNavigator destnode = dest.CreateNavigator();

            foreach (IAttribute rec in Attributes)
            {
                // Undefined attributes, whose values come from style or default, are not written,
                // and neither are object attributes. For example, an element with only Source set
                // writes one attribute.
                if (rec.IsDefined && !rec.IsObjectData)
                {
                    destnode.CreateAttribute(null, rec.Name, null, rec.TargetString);
                }
            }
        }

        protected virtual void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
        {
            // Attached styles are written inside a single PencilStyle child element, and nothing
            // is written when there are none.
            if (StyleResource.Count != 0)
            {
                XPathNavigator dest_node = dest.CreateNavigator();
                XPathNavigator node = xmldoc.CreateElement("PencilStyle").CreateNavigator();

                foreach (OuterResource outrec in StyleResource)
                {
                    outrec.Output(node, xmldoc);
                }

                dest_node.AppendChild(node);
            }
        }

        protected void OutputLists(IXPathNavigable dest, XmlDocument xmldoc, ICollection<IBasicModelElement> collection, string elementname)
        {
            XPathNavigator dest_node = dest.CreateNavigator();

            // An empty collection writes no wrapper element at all.
            if (collection.Count != 0)
            {
                XPathNavigator node = xmldoc.CreateElement(elementname).CreateNavigator();

                foreach (IBasicModelElement recrec in collection)
                {
                    recrec.Output(node, xmldoc);
                }

                dest_node.AppendChild(node);
            }
        }

        protected void OutputObjectBaseAttribute(IXPathNavigable dest, XmlDocument xmldoc, IAttribute attribute, IBasicModelElement resource)
        {
            // Undefined object attributes are omitted. A defined one becomes an element named
            // after the attribute, wrapping the resource's own output.
            if (attribute.IsDefined == false)
                return;

            XPathNavigator dest_node = dest.CreateNavigator();
            XPathNavigator node = xmldoc.CreateElement(attribute.Name).CreateNavigator();

            resource.Output(node, xmldoc);

            dest_node.AppendChild(node);

        }

        /// <summary>
        /// Writes any object as an element named after its type, with one XML attribute per
        /// ConverterAttribute-marked property converted back to a string. This mirrors how
        /// SetAttribute reads such attributes.
        /// </summary>
        protected void OutputCustomObjectAttribute(IXPathNavigable dest, XmlDocument xmldoc, object target)
        {
            XPathNavigator dest_node = dest.CreateNavigator();
            XPathNavigator node = xmldoc.CreateElement(target.GetType().Name).CreateNavigator();

            foreach (PropertyInfo check in target.GetType().GetProperties())
            {
                object[] attrs = check.GetCustomAttributes(typeof(ConverterAttribute), false);

                if (attrs.Length > 0)
                {
                    IValueConverter conv = (attrs[0] as ConverterAttribute).Converter.InvokeMember("", BindingFlags.CreateInstance, null, null, null) as IValueConverter;
                    string value = conv.ConvertBack(check.GetValue(target, null), typeof(string), null, CultureInfo.InvariantCulture) as string;

                    node.CreateAttribute(null, check.Name, null, value);
                }
            }

            dest_node.AppendChild(node);
        }
        public void ValidCheck(IList<CommonException> exceptions)
        {
            ValidCheckImplement(exceptions);
        }
        /// <summary>
        /// Every validator runs even after a failure, because each CommonException is added to the
        /// list; other exception types are not caught. The style resources then add their own
        /// failures.
        /// </summary>
        protected virtual void ValidCheckImplement(IList<CommonException> exceptions)
        {
            IValidator valid;
            foreach (ValidChecker rec in ValidChecker)
            {
                try
                {
                    valid = rec.Checker;
                    valid.Valid(rec.TargetAttribute);
                }
                catch (CommonException ex)
                {
                    exceptions.Add(ex);
                }
            }

            foreach (OuterResource style in StyleResource)
            {
                style.ValidCheck(exceptions);
            }
        }

        protected virtual void StyleChanged()
        {
        }

        /// <summary>
        /// Setting a style name stores it in PencilStyle, calls AttachStyle and then signals
        /// StyleChanged.
        /// </summary>
        void AttachStyle(string name)
        {
            this._pencilstyle.TargetString = name;
            this.AttachStyle();
            this.StyleChanged();
        }
        protected virtual void DoActivateStyle()
        {
            this.StyleChanged();
        }
        /// <summary>
        /// Lets callers raise StyleChanged after parsing, through the overridable DoActivateStyle.
        /// </summary>
        public void ActivateStyle()
        {
            DoActivateStyle();
        }

        protected abstract void AttachStyle();

        /// <summary>
        /// Style and PencilStyle read and write the same stored attribute, so setting either one
        /// makes both return the new name.
        /// </summary>
        public string Style
        {
            set
            {
                this.AttachStyle(value);
            }
            get
            {
                return this._pencilstyle.TargetString;
            }
        }

        public string PencilStyle
        {
            set
            {
                this.AttachStyle(value);
            }
            get
            {
                return this._pencilstyle.TargetString;
            }
        }

        /// <summary>
        /// Holds every attribute registered during construction or added while parsing;
        /// PickAttribute and Output walk it in insertion order.
        /// </summary>
        public ICollection<IAttribute> Attributes { get; private set; }
        public ICollection<OuterResource> StyleResource { get; private set; }

        public string Content { get; set; }

        public string ElementType { get; set; }

        protected List<ValidChecker> ValidChecker { get; private set; }

        private IAttribute _style;
        private IAttribute _pencilstyle;
    }
}
