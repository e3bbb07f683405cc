/*
 * Persists objects to XML by reflection and restores them. Only public properties marked with a
 * SavedAttributeBase subclass take part, and each becomes a child element named after the
 * property. DumpProperty writes the values, recursing into nested objects and list items, and
 * ReadProperty, ReadPropertyAsync and ReadPropertyExt walk the same element shape back into an
 * existing object. The attribute on a property decides whether its value is stored as text
 * (optionally through an IValueConverter), as a nested element tree filled into the existing
 * instance, or as a nested tree for which a new instance is created from the TargetClass
 * attribute. A null value is written as an empty element carrying the _NullValue attribute, and
 * the readers turn it back into null. The readers never throw for a single bad property: they
 * record the exception text in the optional errors list and continue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Windows.Data;
using System.Xml.XPath;
using System.Collections;
using System.Windows.Threading;
using System.IO;
using System.Globalization;

namespace Quarovan.WPFLib.Common {
    public static class SerializeSupport {
        //一つ目
        public static void DumpProperty(string fileName, string rootname, object myobject) {
            // Builds a new document with a UTF-8, standalone declaration and one root element
            // named rootname. The object's saved properties become that element's children, and
            // the result is written to the file.
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration declaration = xmldoc.CreateXmlDeclaration("1.0", null, null);
            declaration.Encoding = "UTF-8";
            declaration.Standalone = "yes";

            XmlElement element = xmldoc.CreateElement(rootname);
            xmldoc.AppendChild(declaration);
            xmldoc.AppendChild(element);

            DumpProperty(myobject, element, xmldoc); //これは呼ばんといかんか

            xmldoc.PreserveWhitespace = false;
            xmldoc.Save(fileName);
        }

        /// <summary>
        /// Same construction as the file overload, but the document is saved into the caller's
        /// stream. The stream is not closed here.
        /// </summary>
        public static void DumpProperty(Stream dumpStream, string rootname, object myobject) {
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration declaration = xmldoc.CreateXmlDeclaration("1.0", null, null);
            declaration.Encoding = "UTF-8";
            declaration.Standalone = "yes";

            XmlElement element = xmldoc.CreateElement(rootname);
            xmldoc.AppendChild(declaration);
            xmldoc.AppendChild(element);

            DumpProperty(myobject, element, xmldoc); //これは呼ばんといかんか

            xmldoc.PreserveWhitespace = false;
            xmldoc.Save(dumpStream);
        }

        /// <summary>
        /// Returns the serialized document as a string instead of writing it anywhere. OuterXml
        /// includes the declaration.
        /// </summary>
        public static string DumpProperty(string rootname, object myobject) {
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration declaration = xmldoc.CreateXmlDeclaration("1.0", null, null);
            declaration.Encoding = "UTF-8";
            declaration.Standalone = "yes";

            XmlElement element = xmldoc.CreateElement(rootname);
            xmldoc.AppendChild(declaration);
            xmldoc.AppendChild(element);

            DumpProperty(myobject, element, xmldoc); //これは呼ばんといかんか

            xmldoc.PreserveWhitespace = false;
            return xmldoc.OuterXml;
        }

        //二つ目
        public static void DumpProperty(object myobject, IXPathNavigable element, XmlDocument xmldoc) {
            // Unlike the readers, the writer rejects a null object outright, so the top-level
            // object must exist. Nested nulls are handled below with the _NullValue marker
            // instead.
            if (myobject == null) throw new BasicException(BasicErrorCode.NullReference, "myobject", typeof(SerializeSupport));
            if (element == null) throw new BasicException(BasicErrorCode.NullReference, "element", typeof(SerializeSupport));
            if (xmldoc == null) throw new BasicException(BasicErrorCode.NullReference, "xmldoc", typeof(SerializeSupport));

            XPathNavigator navigator = element.CreateNavigator();
            Type targettype = myobject.GetType();

            // GetProperties returns only public properties. The inherit flag false on the next
            // line means that a marker declared on an overridden base property is not seen on the
            // derived type.
            foreach (PropertyInfo prop in targettype.GetProperties()) {
                object[] attrbs = prop.GetCustomAttributes(typeof(SavedAttributeBase), false);

                //AllowMultipleを禁止しているため、一個しか使われない
                foreach (SavedAttributeBase attrb in attrbs) {
                    //propのインスタンスを取得
                    object targetinfo = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture);
                    XmlElement append = xmldoc.CreateElement(prop.Name); //アペンドするエレメント
                    // The new element is appended through its navigator, so the child content is
                    // built on the detached element first and attached to the parent only at the
                    // end.
                    XPathNavigator creator = append.CreateNavigator(); //アペンドするエレメントの作成(append.CreateNavigatorを呼ばないと、アペンドした時に無茶苦茶な出力が帰ってくる)

                    // A list value is checked before the null and handling checks, so every IList
                    // is written as a sequence of "item" children whatever its marker says.
                    if (targetinfo != null && typeof(IList).IsAssignableFrom(targetinfo.GetType())) {//IListの場合
                        IList targetlist = (IList)targetinfo;
                        foreach (object targetobj in targetlist) {
                            XmlElement itemelm = xmldoc.CreateElement("item"); //listの各アイテムのアペンドするエレメント
                            XPathNavigator itemnav = itemelm.CreateNavigator();
                            //Objectを保存（または保存しない）
                            if (attrb.Handling != InstanceHandling.None) {
                                //オブジェクトの型を入れておく。
                                itemnav.CreateAttribute("", "TargetClass", "", targetobj.GetType().FullName);
                                DumpProperty(targetobj, itemnav, xmldoc);
                            } else {
                                string resultstring;

                                if (attrb.Converter != null) {
                                    // A new converter instance is created for every value, so the
                                    // converter type needs a public parameterless constructor. Its
                                    // ConvertBack must return a string, or the cast throws.
                                    resultstring = (string)((IValueConverter)Activator.CreateInstance(attrb.Converter)).ConvertBack(targetobj, typeof(string), null, CultureInfo.InvariantCulture); //convert
                                } else {
                                    resultstring = targetobj.ToString();
                                }

                                itemelm.InnerText = resultstring;
                            }
                            creator.AppendChild(itemnav); //target アペンダー
                        }
                    } else if (targetinfo == null) {
                        // Writes an empty element with _NullValue="True". Each reader sees the
                        // non-empty attribute and assigns null instead of parsing content.
                        creator.CreateAttribute(string.Empty, _nullprop, string.Empty, true.ToString());
                    } else if (attrb.Handling != InstanceHandling.None) {//任意の定義オブジェクトの場合
                        // Only StoredCreateObject records the concrete type. StoredExistObject
                        // relies on the reader finding an instance already in the property.
                        if (attrb.Handling == InstanceHandling.StoredCreateObject) {//オブジェクトの型を格納する
                            //オブジェクトの型を入れておく。
                            creator.CreateAttribute("", "TargetClass", "", targetinfo.GetType().FullName);
                        }
                        DumpProperty(targetinfo, creator, xmldoc);
                    } else {//固定オブジェクトの場合一個ずつ出力する
                        //ここで、コンバータがあるなら使う。
                        string resultstring;

                        if (attrb.Converter != null) {
                            // Plain values take the converter's ConvertBack path, so the
                            // converter's Convert direction must be able to parse this text back
                            // when reading.
                            resultstring = (string)((IValueConverter)Activator.CreateInstance(attrb.Converter)).ConvertBack(targetinfo, typeof(string), null, CultureInfo.InvariantCulture); //convert
                        } else {
                            resultstring = targetinfo.ToString();
                        }

                        append.InnerText = resultstring;
                    }

                    // Each element is attached to the parent only after its contents are complete.
                    navigator.AppendChild(creator); //thisにAppendする。
                }
            }
        }
        //XmlElementからobjectを生成(TargetClass属性がなければnotarget属性による作成)
        private static object CreateInstance(XPathNavigator navigator, Type notarget) {
            // GetAttribute returns "" when TargetClass is absent, which triggers the fallback to
            // the notarget type, the marker's DefaultCreate.
            string targetname = navigator.GetAttribute("TargetClass", "");

            if (string.IsNullOrEmpty(targetname)) {
                if (notarget == null) throw new BasicException(BasicErrorCode.FailedToExecute, "生成するオブジェクト名の取得に失敗 (TargetClass)", typeof(SerializeSupport));
                targetname = notarget.FullName;
            }
            // The type name is resolved by AssemblyHandler, and a null result is turned into an
            // exception, so callers never receive a null instance.
            object target = AssemblyHandler.CreateInstance(targetname);
            if (target == null) throw new BasicException(BasicErrorCode.FailedToExecute, "オブジェクトの生成に失敗 :" + targetname, typeof(SerializeSupport));
            return target;
        }

        /// <summary>
        /// Looks only at direct children and returns the first match by local name. Value is the
        /// XPath string value, so for a nested element it is the concatenated text of all its
        /// descendants. Both no children and no match give "".
        /// </summary>
        public static string GetPropertyValue(IXPathNavigable element, string target) {
            XPathNavigator navigator = element.CreateNavigator();

            if (!navigator.MoveToFirstChild()) return string.Empty; //無い場合

            while (true) {
                if (navigator.LocalName == target) {
                    return navigator.Value;
                }
                if (!navigator.MoveToNext()) break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills an existing object in place from the children of element. Child elements whose
        /// names match no public property, or whose property has no marker, are skipped silently.
        /// Attributes on element itself are ignored here; ReadPropertyExt also reads them.
        /// </summary>
        public static void ReadProperty(object myobject, IXPathNavigable element, List<string> errors) { //syncで読み込み
            if (myobject == null) throw new BasicException(BasicErrorCode.NullReference, "myobject", typeof(SerializeSupport));
            if (element == null) throw new BasicException(BasicErrorCode.NullReference, "element", typeof(SerializeSupport));

            XPathNavigator navigator = element.CreateNavigator();

            Type targettype = myobject.GetType();

            // An element with no children leaves the object untouched.
            if (!navigator.HasChildren) return;

            //Read
            navigator.MoveToFirstChild();
            while (true) {
                PropertyInfo prop;
                // GetProperty by name is case-sensitive and looks only for public members. An
                // ambiguous match, such as an overloaded indexer name, throws
                // AmbiguousMatchException, and because this lookup sits outside the try, that
                // exception is not caught here.
                if ((prop = targettype.GetProperty(navigator.LocalName)) != null) {
                    object[] attrbs = prop.GetCustomAttributes(typeof(SavedAttributeBase), false);

                    //AllowMultipleを禁止しているため、一個しか使われない
                    foreach (SavedAttributeBase attrb in attrbs) {
                        try {
                            object targetinfo = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture);
                            // A list is recognised from the property's current value, so list
                            // properties must already hold an instance. The list is cleared and
                            // refilled, never replaced. A null list property falls through to the
                            // scalar branches below.
                            if (targetinfo != null && typeof(IList).IsAssignableFrom(targetinfo.GetType())) {//IListの場合
                                IList targetlist = (IList)targetinfo;
                                targetlist.Clear();
                                if (navigator.HasChildren) {
                                    XPathNavigator innernavi = navigator.CreateNavigator();
                                    innernavi.MoveToFirstChild();
                                    while (true) {
                                        // Each item has its own try, so one bad item is recorded
                                        // and skipped while the rest of the list still loads.
                                        try {
                                            object append;
                                            if (attrb.Handling != InstanceHandling.None) {
                                                // Item elements normally carry TargetClass from
                                                // DumpProperty. DefaultCreate is used only when that
                                                // attribute is missing.
                                                append = CreateInstance(innernavi, attrb.DefaultCreate);
                                                ReadProperty(append, innernavi, errors);
                                            } else if (attrb.Converter != null) {
                                                append = ((IValueConverter)Activator.CreateInstance(attrb.Converter)).Convert(innernavi.Value, typeof(object), null, CultureInfo.InvariantCulture);
                                            } else append = innernavi.Value;

                                            targetlist.Add(append);
                                        } catch (Exception e) {
                                            if (errors != null) errors.Add(e.ToString());
                                        }
                                        if (!innernavi.MoveToNext()) break;
                                    }
                                }
                            } else if (string.IsNullOrEmpty(navigator.GetAttribute(_nullprop, string.Empty))) {
                                if (attrb.Handling != InstanceHandling.None) {
                                    object target;
                                    if (attrb.Handling == InstanceHandling.StoredCreateObject) {
                                        // StoredCreateObject replaces the property with a fresh
                                        // instance, which needs a public setter. StoredExistObject
                                        // below reuses the current value and needs only a getter.
                                        target = CreateInstance(navigator, attrb.DefaultCreate); //新規作成
                                        targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { target }, CultureInfo.InvariantCulture); //Property代入
                                    } else {
                                        target = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture);
                                        //Property作成済み
                                    }
                                    // The nested element is read recursively into the target. If
                                    // the existing property value is null, the recursion throws,
                                    // and the exception lands in errors.
                                    ReadProperty(target, navigator, errors);
                                } else if (attrb.Converter != null) {
                                    object val = ((IValueConverter)Activator.CreateInstance(attrb.Converter)).Convert(navigator.Value, typeof(object), null, CultureInfo.InvariantCulture);
                                    targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { val }, CultureInfo.InvariantCulture); //直代入
                                } else {
                                    // Without a converter the element text is assigned as a
                                    // string, so the property must accept a string or the
                                    // SetProperty call throws into errors.
                                    targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { navigator.Value }, CultureInfo.InvariantCulture); //直代入
                                }
                            } else {
                                targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { null }, CultureInfo.InvariantCulture);
                            }
                        } catch (Exception e) {
                            if (errors != null) errors.Add(e.ToString());
                        }
                        // Only the first marker found on a property is applied, even if more than
                        // one subclass is present.
                        break;
                    }
                }
                // Siblings are visited in document order, so a property that appears twice is read
                // twice, and the later element wins.
                if (!navigator.MoveToNext()) break;
            }
        }

        //非同期で読み込み
        public static void ReadPropertyAsync(object myobject, IXPathNavigable element, List<string> errors, Dispatcher dispatcher) {
            if (myobject == null) throw new BasicException(BasicErrorCode.NullReference, "myobject", typeof(SerializeSupport));
            if (element == null) throw new BasicException(BasicErrorCode.NullReference, "element", typeof(SerializeSupport));

            XPathNavigator navigator = element.CreateNavigator();
            Type targettype = myobject.GetType();

            if (!navigator.HasChildren) return;

            navigator.MoveToFirstChild();

            while (true) {
                PropertyInfo prop;
                if ((prop = targettype.GetProperty(navigator.LocalName)) != null) {
                    object[] attrbs = prop.GetCustomAttributes(typeof(SavedAttributeBase), false);

                    //AllowMultipleを禁止しているため、一個しか使われない
                    foreach (SavedAttributeBase attrb in attrbs) {
                        try {
                            object targetinfo = null;
                            // Invoke blocks until the getter has run on the dispatcher thread, so
                            // targetinfo is set before the list test on the next line.
                            dispatcher.Invoke(new Action(delegate() { targetinfo = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture); }), DispatcherPriority.Background, null);
                            if (targetinfo != null && typeof(IList).IsAssignableFrom(targetinfo.GetType())) {//IListの場合
                                IList targetlist = (IList)targetinfo;
                                dispatcher.Invoke(new Action(delegate() { targetlist.Clear(); }), DispatcherPriority.Background, null);
                                if (navigator.HasChildren) {
                                    XPathNavigator innernavi = navigator.CreateNavigator();
                                    innernavi.MoveToFirstChild();
                                    while (true) {
                                        try {
                                            object append = null;
                                            if (attrb.Handling != InstanceHandling.None) {
                                                // The new item is created on the dispatcher thread,
                                                // and then its children are read back on this thread
                                                // through further Invoke calls.
                                                dispatcher.Invoke(new Action(delegate() { append = CreateInstance(innernavi, attrb.DefaultCreate); }), DispatcherPriority.Background, null);
                                                ReadPropertyAsync(append, innernavi, errors, dispatcher);
                                            } else if (attrb.Converter != null) {
                                                // The converter object is created on the calling
                                                // thread, and only its Convert call runs on the
                                                // dispatcher.
                                                IValueConverter converter = (IValueConverter)Activator.CreateInstance(attrb.Converter);
                                                dispatcher.Invoke(new Action(delegate() { append = converter.Convert(innernavi.Value, typeof(object), null, CultureInfo.InvariantCulture); }), DispatcherPriority.Background, null);
                                            } else append = innernavi.Value;
                                            dispatcher.Invoke(new Action(delegate() { targetlist.Add(append); }), DispatcherPriority.Background, null);
                                        } catch (Exception e) {
                                            if (errors != null) errors.Add(e.ToString());
                                        }
                                        if (!innernavi.MoveToNext()) break;
                                    }
                                }
                            } else if (!string.IsNullOrEmpty(navigator.GetAttribute(_nullprop, string.Empty))) {
                                dispatcher.Invoke(new Action(delegate() { targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { null }, CultureInfo.InvariantCulture); }), DispatcherPriority.Background, null);
                            } else if (attrb.Handling != InstanceHandling.None) {
                                object target = null;

                                // Creating and assigning the instance, or fetching the existing
                                // one, happen in one dispatcher call, so the property is set
                                // before the recursion below starts filling the instance.
                                dispatcher.Invoke(new Action(delegate() {
                                    if (attrb.Handling == InstanceHandling.StoredCreateObject) {
                                        target = CreateInstance(navigator, attrb.DefaultCreate); //新規作成
                                        targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { target }, CultureInfo.InvariantCulture); //Property代入
                                    } else {
                                        target = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture);
                                        //Property作成済み
                                    }
                                }), DispatcherPriority.Background, null);

                                ReadPropertyAsync(target, navigator, errors, dispatcher);
                            } else {
                                dispatcher.Invoke(new Action(delegate() {
                                    if (attrb.Converter != null) {
                                        object val = ((IValueConverter)Activator.CreateInstance(attrb.Converter)).Convert(navigator.Value, typeof(object), null, CultureInfo.InvariantCulture);
                                        targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { val }, CultureInfo.InvariantCulture); //直代入
                                    } else targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { navigator.Value }, CultureInfo.InvariantCulture); //直代入
                                }), DispatcherPriority.Background, null);
                            }
                        } catch (Exception e) {
                            if (errors != null) errors.Add(e.ToString());
                        }
                        break;
                    }
                }
                if (!navigator.MoveToNext()) break;
            }
        }

        //これはちゃんと冗長テストしていない。
        public static void ReadPropertyExt(object myobject, IXPathNavigable element, List<string> errors) {
            if (myobject == null) throw new BasicException(BasicErrorCode.NullReference, "myobject", typeof(SerializeSupport));
            if (element == null) throw new BasicException(BasicErrorCode.NullReference, "element", typeof(SerializeSupport));

            XPathNavigator navigator = element.CreateNavigator();
            Type targettype = myobject.GetType();

            if (navigator.HasAttributes) {//Attributeもついでに処理
                XPathNavigator innernavi = navigator.CreateNavigator();
                // Every attribute is tried, including TargetClass and _NullValue. They affect the
                // object only if it has a marked public property of that exact name.
                innernavi.MoveToFirstAttribute();

                while (true) {//attributeを読み込む
                    PropertyInfo prop;
                    if ((prop = targettype.GetProperty(innernavi.LocalName)) != null) {
                        object[] attrbs = prop.GetCustomAttributes(typeof(SavedAttributeBase), false);

                        foreach (SavedAttributeBase attrb in attrbs) {
                            try {
                                //ここに来た場合はコンバータを通すしかない。
                                if (attrb.Converter != null) {
                                    object val = ((IValueConverter)Activator.CreateInstance(attrb.Converter)).Convert(innernavi.Value, typeof(object), null, CultureInfo.InvariantCulture);
                                    targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { val }, CultureInfo.InvariantCulture); //直代入
                                } else targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { innernavi.Value }, CultureInfo.InvariantCulture); //直代入
                            } catch (Exception e) {
                                if (errors != null) errors.Add(e.ToString());
                            }
                            break;
                        }
                    }
                    if (!innernavi.MoveToNextAttribute()) break;
                }
            }

            // Attribute values are applied before child elements, so a child element with the same
            // property name overrides the attribute.
            if (!navigator.HasChildren) return;

            //Read
            navigator.MoveToFirstChild();
            while (true) { //childドメインを読み込む

                PropertyInfo prop;
                if ((prop = targettype.GetProperty(navigator.LocalName)) != null) {
                    object[] attrbs = prop.GetCustomAttributes(typeof(SavedAttributeBase), false);

                    //AllowMultipleを禁止しているため、一個しか使われない
                    foreach (SavedAttributeBase attrb in attrbs) {
                        try {
                            object targetinfo = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture);
                            if (targetinfo != null && typeof(IList).IsAssignableFrom(targetinfo.GetType())) {//IListの場合
                                IList targetlist = (IList)targetinfo;
                                targetlist.Clear();
                                if (navigator.HasChildren) {
                                    XPathNavigator innernavi = navigator.CreateNavigator();
                                    innernavi.MoveToFirstChild();
                                    while (true) {
                                        try {
                                            object append;
                                            if (attrb.Handling != InstanceHandling.None) {
                                                append = CreateInstance(innernavi, attrb.DefaultCreate);
                                                ReadPropertyExt(append, innernavi, errors);
                                            } else if (attrb.Converter != null) {
                                                append = ((IValueConverter)Activator.CreateInstance(attrb.Converter)).Convert(innernavi.Value, typeof(object), null, CultureInfo.InvariantCulture);
                                            } else append = innernavi.Value;

                                            targetlist.Add(append);
                                        } catch (Exception e) {
                                            if (errors != null) errors.Add(e.ToString());
                                        }
                                        if (!innernavi.MoveToNext()) break;
                                    }
                                }
                            } else if (!string.IsNullOrEmpty(navigator.GetAttribute(_nullprop, string.Empty))) {
                                targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { null }, CultureInfo.InvariantCulture);
                            } else if (attrb.Handling != InstanceHandling.None) {
                                object target;
                                if (attrb.Handling == InstanceHandling.StoredCreateObject) {
                                    target = CreateInstance(navigator, attrb.DefaultCreate); //新規作成
                                    targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { target }, CultureInfo.InvariantCulture); //Property代入
                                } else {
                                    target = targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, myobject, null, CultureInfo.InvariantCulture);
                                    //Property作成済み
                                }
                                // Recursing through ReadPropertyExt lets nested elements also take
                                // values from attributes.
                                ReadPropertyExt(target, navigator, errors);
                            } else if (attrb.Converter != null) {
                                object val = ((IValueConverter)Activator.CreateInstance(attrb.Converter)).Convert(navigator.Value, typeof(object), null, CultureInfo.InvariantCulture);
                                targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { val }, CultureInfo.InvariantCulture); //直代入
                            } else {
                                targettype.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, myobject, new object[] { navigator.Value }, CultureInfo.InvariantCulture); //直代入
                            }
                        } catch (Exception e) {
                            if (errors != null) errors.Add(e.ToString());
                        }
                        break;
                    }
                }
                if (!navigator.MoveToNext()) break;
            }
        }

        public static string GetAttribute(IXPathNavigable elm, string tag) {
            XPathNavigator navigator = elm.CreateNavigator();
            // Reads the attribute in the empty namespace. An absent attribute gives "", not null.
            return navigator.GetAttribute(tag, "");
        }

        /// <summary>
        /// The name of the marker attribute written for null property values. The writer sets it to
        /// "True", and the readers only test whether it is non-empty.
        /// </summary>
        private static readonly string _nullprop = "_NullValue";
    }

    /// <summary>
    /// Carries the per-property settings that drive SerializeSupport: the converter for text
    /// values, the handling mode that selects text, in-place or new-instance storage, and the
    /// fallback type used when TargetClass is missing.
    /// </summary>
    public class SavedAttributeBase : Attribute {
        public SavedAttributeBase(Type converter, InstanceHandling handling, Type create) { //オブジェクトに使うコンバータ
            Converter = converter;
            Handling = handling;
            DefaultCreate = create;
        }
        public Type Converter { get; private set; } //コンバータ

        public InstanceHandling Handling { get; private set; } //生成方法

        public Type DefaultCreate { get; private set; } //生成型
    }

    /// <summary>
    /// Marks a property that is stored as element text. A converter type, if given, is instantiated
    /// for each value, with ConvertBack used on write and Convert used on read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SavedAttribute : SavedAttributeBase {
        public SavedAttribute() : this(null) { //オブジェクトに使うコンバータ
        }

        public SavedAttribute(Type converter) : base(converter, InstanceHandling.None, null) { //オブジェクトに使うコンバータ
        }
    }

    /// <summary>
    /// Marks a property that is stored as a nested element tree of its own marked properties,
    /// rather than as text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SavedElementAttribute : SavedAttributeBase {
        /// <summary>
        /// The default is StoredExistObject: reading fills the instance already in the property and
        /// does not replace it.
        /// </summary>
        public SavedElementAttribute() : this(false) { //省略型
        }

        public SavedElementAttribute(bool iscreate) : base(null, iscreate ? InstanceHandling.StoredCreateObject : InstanceHandling.StoredExistObject, null) { //IsCreateがTrueだとき、読み込み時に新規に生成する。(dumpは両方とも新規create)
        }

        /// <summary>
        /// Always creates a new instance on read. The given type is used when the element has no
        /// TargetClass, and the writer does record TargetClass for this mode.
        /// </summary>
        public SavedElementAttribute(Type create) : base(null, InstanceHandling.StoredCreateObject, create) { //こちらはVector3のような決められた方でしか新規生成できない場合
        }
    }
}
