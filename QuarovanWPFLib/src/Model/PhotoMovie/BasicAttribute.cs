/*
 * Holds one named XML attribute as a string and resolves reads in a fixed order: a value set
 * explicitly or parsed from XML, then the first matching entry in the shared style resources, then
 * a default. Value parses the resolved string as an invariant-culture double, TargetString returns
 * it unchanged, and TargetObject passes it through an optional IValueConverter to ConvertType.
 * Setters store the string form and mark the attribute defined. Undefine makes the getters fall
 * back again without erasing the stored string. IsObjectData is false, so
 * XmlHandleModel.OutputAttribute writes the attribute as an XML attribute.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public class BasicAttribute : IAttribute
    {
        public BasicAttribute(string name, ICollection<OuterResource> style)
        {
            Name = name;
            this._myvalue = "";
            this._style = style;
            Defined = false;
            ConvertType = null;
        }

        /// <summary>
        /// Takes both the name and the value from the XML node itself and marks the attribute
        /// defined, so the parsed text wins over style and default.
        /// </summary>
        public BasicAttribute(IXPathNavigable attach, ICollection<OuterResource> style)
        {
            if (attach == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "Constructor()/attach", GetType());

            XPathNavigator node = attach.CreateNavigator();

            Name = node.LocalName;
            this._myvalue = node.Value;
            this._style = style;
            Defined = true;
            ConvertType = null;
        }

        public BasicAttribute(string name, IValueConverter conv, Type type, ICollection<OuterResource> style)
        {
            Name = name;
            this._myvalue = "";
            Converter = conv;
            ConvertType = type;
            Defined = false;
            this._style = style;
        }

        public BasicAttribute(IXPathNavigable attach, IValueConverter conv, Type type, ICollection<OuterResource> style)
        {
            if (attach == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.InputParameterIsNull, "Constructor()/attach", GetType());

            XPathNavigator node = attach.CreateNavigator();

            Name = node.LocalName;
            Converter = conv;
            ConvertType = type;
            this._myvalue = node.Value;
            Defined = true;
            this._style = style;
        }

        public double Value
        {
            get
            {
                string check = string.Empty;

                // Any parse failure, including a null default left by SetDefaultObject(null), is
                // rethrown as ResourceException naming the attribute and the style string that was
                // tried.
                try
                {
                    if (Defined)
                    {
                        return double.Parse(this._myvalue, CultureInfo.InvariantCulture.NumberFormat);
                    }

                    check = GetStyleResource(Name);

                    if (check != null)
                    {
                        return double.Parse(check, CultureInfo.InvariantCulture.NumberFormat);
                    }

                    return double.Parse(_default, CultureInfo.InvariantCulture.NumberFormat);
                }
                catch (Exception)
                {
                    throw new Common.ResourceException(Common.BasicErrorCode.XmlAttributeConvertFailed, "Failed to Get XML Attribute Value - " + Name + "(" + check + ")", GetType());
                }
            }
            set
            {
                // Stored in invariant form, so 0.5 becomes "0.5" even under a culture that uses a
                // comma as decimal separator, and the getter parses it back the same way.
                this._myvalue = value.ToString(CultureInfo.InvariantCulture.NumberFormat);
                Defined = true;
            }
        }

        public string TargetString
        {
            set
            {
                this._myvalue = value;
                Defined = true;
            }
            get
            {
                if (Defined)
                {
                    return this._myvalue;
                }
                string check = GetStyleResource(Name);
                if (check != null)
                {
                    return check;
                }
                // Can return null when the default was set through SetDefaultObject(null).
                return _default;
            }
        }

        public object TargetObject
        {
            get
            {
                string check = string.Empty;
                try
                {
                    if (Defined)
                    {
                        check = this._myvalue;
                    }
                    else
                    {
                        check = GetStyleResource(Name);
                        if (check == null)
                            check = _default;
                    }

                    // Without a converter, or when nothing resolves, the raw string or null is
                    // returned instead of a ConvertType instance.
                    if (Converter != null && check != null)
                        return Converter.Convert(check, ConvertType, null, CultureInfo.InvariantCulture);

                    return check;
                }
                catch (Exception)
                {
                    throw new Common.ResourceException(Common.BasicErrorCode.XmlAttributeConvertFailed, "Failed to Get XML Attribute TargetObject Value - " + Name + "(" + check + ")", GetType());
                }
            }
            set
            {
                try
                {
                    // The converter turns the object back into its stored string form. Without a
                    // converter, ToString is used, and null stores the current default string as
                    // an explicit value.
                    if (Converter != null)
                        this._myvalue = (string)Converter.ConvertBack(value, typeof(string), null, CultureInfo.InvariantCulture);
                    else if (value != null)
                        this._myvalue = value.ToString();
                    else
                        this._myvalue = _default;

                    Defined = true;
                }
                catch (Exception)
                {
                    throw new Common.ResourceException(Common.BasicErrorCode.XmlAttributeConvertFailed, "Failed to XML Attribute TargetObject Value - " + Name + "(" + value.ToString() + ")", GetType());
                }
            }
        }

        public bool IsDefined
        {
            get
            {
                return Defined;
            }
        }

        /// <summary>
        /// Only clears the flag. The next setter overwrites the old string, and until then reads
        /// fall back to style or default.
        /// </summary>
        public void Undefine()
        {
            Defined = false;
        }

        public bool IsObjectData
        {
            get
            {
                return false;
            }
        }

        public void SetDefaultString(string str)
        {
            _default = str;
        }
        public void SetDefaultValue(double val)
        {
            _default = val.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }
        /// <summary>
        /// Converts the default to its string form the same way the TargetObject setter does; a
        /// null default leaves the default null.
        /// </summary>
        public void SetDefaultObject(object val)
        {
            try
            {
                if (Converter != null && val != null)
                    _default = (string)Converter.ConvertBack(val, typeof(string), null, CultureInfo.InvariantCulture);
                else if (val != null)
                    _default = val.ToString();
                else
                    _default = null;
            }
            catch (Exception)
            {
                throw new Common.PhotoMovie.PhotoMovieException(Common.BasicErrorCode.XmlAttributeConvertFailed, "Failed to SetDefault Value (" + Name + ")", GetType());
            }
        }

        public string Name { get; set; }
        protected Type ConvertType { get; set; }
        protected IValueConverter Converter { get; set; }
        protected bool Defined { get; set; }

        /// <summary>
        /// Walks the style resources in order and returns the value of the first ResourceAttribute
        /// with this name. It returns null when nothing matches or no style collection exists.
        /// Reaching an OuterResource whose TargetResource is null throws StyleIsNotFound, even if a
        /// later style would match.
        /// </summary>
        protected string GetStyleResource(string name)
        {
            if(Style!=null)
                foreach (OuterResource style in Style)
                {
                    Resource rec = style.TargetResource;

                    if (rec == null)
                        throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.StyleIsNotFound, "Style=" + style.Target, GetType());

                    foreach (ResourceAttribute check in rec.Attributes)
                    {
                        if (check.Name == name)
                        {
                            return check.Value;
                        }
                    }
                }

            return null;
        }

        private string _myvalue;
        private string _default;
        /// <summary>
        /// When the attribute is created through XmlHandleModel, this is the same collection
        /// instance as the model's StyleResource, so the getters also see styles added later.
        /// </summary>
        private ICollection<OuterResource> _style;
        protected ICollection<OuterResource> Style
        {
            get
            {
                return _style;
            }
        }
    }
}
