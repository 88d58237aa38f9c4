// Stands in for Silverlight 5's XAML reader (no registry serves Silverlight): builds objects from XAML by reflection, for Application.LoadComponent and XamlReader.Load.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        internal const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Attributes and elements the reader met and could not apply ("Type.Member"); they are skipped, not fatal.</summary>
        internal static readonly HashSet<string> Skipped = new HashSet<string>();

        /// <summary>Applies the XAML resource named by uri ("/Assembly;component/path.xaml") to the existing component.</summary>
        public static void LoadComponent(object component, Uri uri)
        {
            string s = uri.OriginalString.TrimStart('/');
            int i = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            Assembly assembly = i < 0 ? component.GetType().Assembly
                : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, s.Substring(0, i), StringComparison.OrdinalIgnoreCase));
            string path = "component/" + (i < 0 ? s : s.Substring(i + ";component/".Length));
            string resource = assembly == null ? null : assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (resource == null) throw new XamlParseException("XAML resource not found: " + uri.OriginalString);
            string xaml;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource))) xaml = reader.ReadToEnd();
            new XamlBuilder(component).Element(Parse(xaml), component);
        }

        /// <summary>Builds every object of the XAML and returns the root.</summary>
        public static object Load(string xaml)
        {
            return new XamlBuilder(null).Element(Parse(xaml), null);
        }

        static XElement Parse(string xaml)
        {
            try { return XDocument.Parse(xaml, LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace).Root; }
            catch (XmlException e) { throw new XamlParseException(e.Message, e.LineNumber, e.LinePosition, e); }
        }

        /// <summary>The CLR namespaces an xmlns stands for (the presentation, SDK and Toolkit xmlns take all the stand-in's namespaces).</summary>
        internal static string[] Namespaces(string xmlns)
        {
            if (xmlns.StartsWith("clr-namespace:"))
            {
                string ns = xmlns.Substring("clr-namespace:".Length);
                int semi = ns.IndexOf(';');
                return new[] { (semi < 0 ? ns : ns.Substring(0, semi)).Trim() };
            }
            if (xmlns.StartsWith("using:")) return new[] { xmlns.Substring(6).Trim() };
            if (xmlns == "" || xmlns.StartsWith("http://schemas.microsoft.com/winfx/2006/xaml/presentation") || xmlns == "http://schemas.microsoft.com/client/2007")
                return new[] { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
                    "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Media.Animation", "System.Windows.Media.Effects",
                    "System.Windows.Documents", "System.Windows.Ink", "System.Windows.Data", "System.Windows.Input",
                    "System.Windows.Controls.DataVisualization", "System.Windows.Controls.Theming", "System.Windows.Navigation" };
            return new string[0];
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>The type an element or owner name stands for in the xmlns, from the stand-in first, then every loaded assembly.</summary>
        internal static Type ResolveType(string xmlns, string name)
        {
            string key = xmlns + "|" + name;
            Type found;
            lock (types) if (types.TryGetValue(key, out found)) return found;
            // the presentation xmlns takes the stand-in and the assemblies built on it; a clr-namespace any loaded assembly
            Assembly sl = typeof(XamlLoader).Assembly;
            bool clr = xmlns.StartsWith("clr-namespace:") || xmlns.StartsWith("using:");
            var assemblies = new[] { sl }.Concat(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != sl && (clr || a.GetReferencedAssemblies().Any(r => r.Name == sl.GetName().Name)))).ToList();
            int named = xmlns.IndexOf(";assembly=");
            if (named > 0)
            {
                // the assembly a clr-namespace names, when it is not loaded yet
                try { assemblies.Add(Assembly.Load(xmlns.Substring(named + ";assembly=".Length).Trim())); }
                catch (IOException) { }
                catch (BadImageFormatException) { }
            }
            foreach (string ns in Namespaces(xmlns))
                foreach (Assembly a in assemblies)
                {
                    found = a.GetType(ns + "." + name, false);
                    if (found != null)
                    {
                        lock (types) types[key] = found;
                        return found;
                    }
                }
            return null;
        }

        /// <summary>A "prefix:Name" or "Name" in the scope of the element.</summary>
        internal static Type ResolveType(XElement scope, string prefixed)
        {
            int colon = prefixed.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefixed.Substring(0, colon));
            return ResolveType(ns == null ? "" : ns.NamespaceName, prefixed.Substring(colon + 1));
        }
    }

    /// <summary>One load: the component whose methods the events name, the object names register in, and the objects being built.</summary>
    sealed class XamlBuilder
    {
        static readonly object Ignored = new object();
        static readonly string[] ContentNames = { "Content", "Child", "Children", "Items", "Inlines", "Blocks", "KeyFrames", "Setters", "Figures", "Segments", "GradientStops", "States", "Storyboard" };
        static readonly Dictionary<string, string> ContentByType = new Dictionary<string, string>
        {
            { "Panel", "Children" }, { "ContentControl", "Content" }, { "UserControl", "Content" }, { "Border", "Child" }, { "ItemsControl", "Items" },
            { "TextBlock", "Inlines" }, { "Popup", "Child" }, { "Viewbox", "Child" }, { "Storyboard", "Children" }, { "PathGeometry", "Figures" },
            { "PathFigure", "Segments" }, { "GradientBrush", "GradientStops" }, { "TransformGroup", "Children" }, { "GeometryGroup", "Children" },
            { "Style", "Setters" }, { "VisualStateGroup", "States" }, { "VisualState", "Storyboard" }, { "Span", "Inlines" }, { "Paragraph", "Inlines" },
            { "RichTextBox", "Blocks" }, { "ContentPresenter", "Content" }, { "InlineUIContainer", "Child" },
        };

        readonly object component;
        object scope;
        readonly List<object> parents;

        /// <summary>outer: the objects around a template, whose Resources its content's StaticResource still sees.</summary>
        public XamlBuilder(object component, IEnumerable<object> outer = null)
        {
            this.component = component;
            parents = outer == null ? new List<object>() : outer.ToList();
        }

        /// <summary>Builds the element (or applies it to the existing object) and returns it.</summary>
        public object Element(XElement e, object existing)
        {
            Type type = existing != null ? existing.GetType() : XamlLoader.ResolveType(e.Name.NamespaceName, e.Name.LocalName);
            if (type == null) throw Error(e, "The type '" + e.Name.LocalName + "' (xmlns '" + e.Name.NamespaceName + "') was not found", null);
            if (existing == null && !typeof(DependencyObject).IsAssignableFrom(type) && !e.HasElements && type.GetConstructor(Type.EmptyTypes) == null || type == typeof(string))
                return Convert(e, e.Value.Trim(), type);
            object obj = existing;
            try
            {
                if (obj == null) obj = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex) { throw Error(e, "Creating " + type.Name + " failed: " + ex.InnerException.Message, ex.InnerException); }
            catch (Exception ex) { throw Error(e, "Cannot create " + type.Name + ": " + ex.Message, ex); }
            if (scope == null) scope = obj;
            var storyboard = obj as Media.Animation.Storyboard;
            if (storyboard != null) storyboard.NameScope = scope as FrameworkElement;
            parents.Add(obj);
            try
            {
                foreach (XAttribute a in e.Attributes()) Attribute(e, obj, a);
                if (IsTemplate(type)) Template(e, obj);
                else Children(e, obj);
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                throw Error(e, ex.Message, ex);
            }
            finally { parents.RemoveAt(parents.Count - 1); }
            return obj;
        }

        static XamlParseException Error(XObject at, string message, Exception inner)
        {
            var li = (IXmlLineInfo)at;
            return new XamlParseException(message, li.LineNumber, li.LinePosition, inner);
        }

        static bool IsTemplate(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Name == "FrameworkTemplate" || t.Name == "DataTemplate" || t.Name == "ControlTemplate" || t.Name == "ItemsPanelTemplate") return true;
            return false;
        }

        /// <summary>Templates are kept, not built: the template's Factory (or XamlText) gets its content, built anew at each call with its events hooked to the component.</summary>
        void Template(XElement e, object template)
        {
            XElement content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
            if (content == null) return;
            var copy = new XElement(content);
            for (XElement p = e; p != null; p = p.Parent)
                foreach (XAttribute a in p.Attributes().Where(a => a.IsNamespaceDeclaration))
                    if (copy.Attribute(a.Name) == null) copy.Add(new XAttribute(a.Name, a.Value));
            string xaml = copy.ToString(SaveOptions.DisableFormatting);
            object owner = component;
            var outer = parents.ToList();
            PropertyInfo factory = template.GetType().GetProperty("Factory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (factory != null && factory.PropertyType == typeof(Func<DependencyObject>))
                factory.SetValue(template, (Func<DependencyObject>)(() => (DependencyObject)new XamlBuilder(owner, outer).Element(XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root, null)), null);
            PropertyInfo text = template.GetType().GetProperty("XamlText", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (text != null) text.SetValue(template, xaml, null);
        }

        void Attribute(XElement e, object obj, XAttribute a)
        {
            if (a.IsNamespaceDeclaration) return;
            string ns = a.Name.NamespaceName, name = a.Name.LocalName;
            if (ns == XamlLoader.XNs)
            {
                if (name == "Name") SetName(obj, a.Value);
                return;
            }
            if (ns == "" && name == "Name") { SetName(obj, a.Value); return; }
            int dot = name.IndexOf('.');
            if (dot < 0)
            {
                if (ns == "") Member(e, obj, obj.GetType(), name, a.Value);
                return;
            }
            Type owner = XamlLoader.ResolveType(ns == "" ? e.GetDefaultNamespace().NamespaceName : ns, name.Substring(0, dot));
            if (owner == null) { Skip(name); return; }
            Member(e, obj, owner, name.Substring(dot + 1), a.Value);
        }

        void SetName(object obj, string name)
        {
            PropertyInfo p = Property(obj.GetType(), "Name");
            if (p != null && p.CanWrite && p.PropertyType == typeof(string)) p.SetValue(obj, name, null);
            if (scope == null) return;
            MethodInfo find = scope.GetType().GetMethod("FindName", new[] { typeof(string) });
            MethodInfo register = scope.GetType().GetMethod("RegisterName", new[] { typeof(string), typeof(object) });
            // When the name is already registered in the scope, the second object keeps its Name
            // but is not registered, and no error is raised; Silverlight rejects a duplicate name
            // in one namescope with a XamlParseException.
            if (register == null || find != null && find.Invoke(scope, new object[] { name }) != null) return;
            register.Invoke(scope, new object[] { name, obj });
        }

        /// <summary>An attribute: a property of obj's type, or an attached property of owner, or an event.</summary>
        void Member(XElement e, object obj, Type owner, string name, string text)
        {
            object value = text;
            if (text.StartsWith("{}")) value = text.Substring(2);
            else if (text.StartsWith("{"))
            {
                string ext;
                List<KeyValuePair<string, string>> args;
                Extension(text, out ext, out args);
                if (ext == "Binding") { Bind(e, obj, owner, name, args); return; }
                value = ExtensionValue(e, ext, args);
                if (value == Ignored) return;
            }
            // a DataTemplate's DataType="prefix:Type" names a type
            if (name == "DataType" && value is string && IsTemplate(obj.GetType())) value = XamlLoader.ResolveType(e, (string)value);
            Assign(e, obj, owner, name, value, text);
        }

        /// <summary>Sets a property of obj's type or an attached property of owner (its static SetX, else its dependency property), or hooks the handler to the event.</summary>
        void Assign(XElement e, object obj, Type owner, string name, object value, string handler)
        {
            if (owner.IsInstanceOfType(obj))
            {
                if (Set(e, obj, name, value)) return;
                EventInfo ev = handler == null ? null : owner.GetEvent(name);
                if (ev != null) { Hook(e, obj, ev, handler); return; }
            }
            else
            {
                MethodInfo setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj));
                if (setter != null) { setter.Invoke(null, new[] { obj, Convert(e, value, setter.GetParameters()[1].ParameterType) }); return; }
            }
            // A member that matches no property, attached setter, dependency property or event is
            // only recorded in Skipped and loading goes on, whereas Silverlight's XAML reader
            // stops with a XamlParseException for an unknown attribute.
            DependencyProperty dp = obj is DependencyObject ? DependencyProperty.Find(owner, name) : null;
            if (dp != null) ((DependencyObject)obj).SetValue(dp, Convert(e, value, dp.PropertyType));
            else Skip(owner.Name + "." + name);
        }

        static void Skip(string what)
        {
            lock (XamlLoader.Skipped) XamlLoader.Skipped.Add(what);
        }

        static PropertyInfo Property(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        /// <summary>Sets obj.name (a CLR property, else a dependency property) or, for a read-only or collection property, adds to it.</summary>
        bool Set(XElement e, object obj, string name, object value)
        {
            PropertyInfo p = Property(obj.GetType(), name);
            if (p == null)
            {
                DependencyProperty dp = obj is DependencyObject ? DependencyProperty.Find(obj.GetType(), name) : null;
                if (dp == null) return false;
                ((DependencyObject)obj).SetValue(dp, Convert(e, value, dp.PropertyType, obj));
                return true;
            }
            bool writable = p.GetSetMethod() != null;
            if (value != null && !(value is string) && !p.PropertyType.IsInstanceOfType(value) && IsCollection(p.PropertyType))
            {
                object list = p.CanRead ? p.GetValue(obj, null) : null;
                if (list == null && writable) p.SetValue(obj, list = Activator.CreateInstance(p.PropertyType), null);
                if (list != null) { XamlValues.Add(list, value); return true; }
            }
            if (!writable) return false;
            p.SetValue(obj, Convert(e, value, p.PropertyType, obj), null);
            return true;
        }

        static bool IsCollection(Type t)
        {
            return typeof(IList).IsAssignableFrom(t) || t.GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1) && typeof(IEnumerable).IsAssignableFrom(t);
        }

        /// <summary>A string to the type in the element's context; other values pass as they are.</summary>
        object Convert(XElement e, object value, Type type, object target = null)
        {
            string s = value as string;
            if (s == null || type.IsInstanceOfType(value) && type != typeof(object)) return value;
            if (type == typeof(object))
            {
                // a Setter's Value takes the type of the property it sets
                PropertyInfo property = target == null ? null : Property(target.GetType(), "Property");
                DependencyProperty dp = property == null ? null : property.GetValue(target, null) as DependencyProperty;
                return dp == null ? s : XamlValues.FromString(s, dp.PropertyType, e);
            }
            if (type == typeof(DependencyProperty)) return FindProperty(e, s);
            return XamlValues.FromString(s, type, e);
        }

        /// <summary>A Setter's Property: the name on the TargetType of the Style or template being built, or "Owner.Name".</summary>
        DependencyProperty FindProperty(XElement e, string s)
        {
            int dot = s.LastIndexOf('.');
            Type owner = dot < 0 ? null : XamlLoader.ResolveType(e, s.Substring(0, dot));
            for (int i = parents.Count - 1; owner == null && i >= 0; i--)
            {
                PropertyInfo p = Property(parents[i].GetType(), "TargetType");
                if (p != null) owner = p.GetValue(parents[i], null) as Type;
            }
            DependencyProperty dp = owner == null ? null : DependencyProperty.Find(owner, s.Substring(dot + 1));
            if (dp == null) Skip("Setter.Property " + s);
            return dp;
        }

        void Hook(XElement e, object obj, EventInfo ev, string method)
        {
            // Without a component, as for Load, event attributes are passed over silently;
            // Silverlight's XamlReader.Load fails on XAML that names event handlers.
            if (component == null) return;
            Delegate d = null;
            for (Type t = component.GetType(); d == null && t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (d == null && m.Name == method) d = Delegate.CreateDelegate(ev.EventHandlerType, component, m, false);
            if (d == null) throw Error(e, "No method " + method + " on " + component.GetType().Name + " fits the event " + ev.Name, null);
            ev.GetAddMethod(true).Invoke(obj, new object[] { d });
        }

        void Children(XElement e, object obj)
        {
            bool hasElements = e.Elements().Any();
            foreach (XNode node in e.Nodes())
            {
                var child = node as XElement;
                if (child == null)
                {
                    var text = node as XText;
                    if (text == null || string.IsNullOrWhiteSpace(text.Value)) continue;
                    string s = Text(text);
                    PropertyInfo textProperty = hasElements ? null : Property(obj.GetType(), "Text");
                    if (textProperty != null && textProperty.GetSetMethod() != null) textProperty.SetValue(obj, s, null);
                    else Content(e, obj, s, null);
                }
                else if (child.Name.LocalName.Contains(".")) PropertyElement(child, obj);
                else Content(child, obj, Element(child, null), child);
            }
        }

        /// <summary>Text content with its white space collapsed, trimmed at the start and end of the element.</summary>
        static string Text(XText text)
        {
            string s = System.Text.RegularExpressions.Regex.Replace(text.Value, @"\s+", " ");
            if (text.PreviousNode == null) s = s.TrimStart();
            if (text.NextNode == null) s = s.TrimEnd();
            return s;
        }

        /// <summary>A child element or text: added to a dictionary or list, else set to the content property.</summary>
        void Content(XElement at, object obj, object value, XElement valueElement)
        {
            if (IsDictionary(obj)) { AddResource(obj, valueElement, value); return; }
            string name = ContentProperty(obj.GetType());
            Type run = name == "Inlines" && value is string ? XamlLoader.ResolveType("", "Run") : null;
            if (run != null)
            {
                // text among a TextBlock's inline elements is a Run
                object r = Activator.CreateInstance(run);
                Set(at, r, "Text", value);
                value = r;
            }
            if (name != null && Set(at, obj, name, value)) return;
            if (name == null && IsCollection(obj.GetType())) { XamlValues.Add(obj, value); return; }
            Skip(obj.GetType().Name + " content " + (name ?? "(none)"));
        }

        static string ContentProperty(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                object attr = t.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "ContentPropertyAttribute");
                if (attr != null) return (string)attr.GetType().GetProperty("Name").GetValue(attr, null);
                string name;
                if (ContentByType.TryGetValue(t.Name, out name) && Property(type, name) != null) return name;
            }
            return ContentNames.FirstOrDefault(n => Property(type, n) != null);
        }

        static bool IsDictionary(object obj)
        {
            return obj is IDictionary || obj.GetType().Name == "ResourceDictionary";
        }

        void AddResource(object dictionary, XElement e, object value)
        {
            object key = e == null ? null : (string)e.Attribute(XName.Get("Key", XamlLoader.XNs)) ?? (string)e.Attribute(XName.Get("Name", XamlLoader.XNs)) ?? (string)e.Attribute("Name");
            if (key == null && value != null && Property(value.GetType(), "TargetType") != null) key = Property(value.GetType(), "TargetType").GetValue(value, null);
            // an implicit DataTemplate is kept under its DataType
            if (key == null && value != null && IsTemplate(value.GetType()) && Property(value.GetType(), "DataType") != null) key = Property(value.GetType(), "DataType").GetValue(value, null);
            // A keyless resource that is neither a Style nor a template with a DataType is dropped
            // and only recorded in Skipped; Silverlight fails the load with a XamlParseException
            // instead.
            if (key == null) { Skip("resource without x:Key"); return; }
            if (dictionary is IDictionary) { ((IDictionary)dictionary)[key] = value; return; }
            MethodInfo add = dictionary.GetType().GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == 2);
            add.Invoke(dictionary, new[] { key, value });
        }

        /// <summary>&lt;Type.Property&gt; (a property of the object, or an attached one of another type): its elements are set or added.</summary>
        void PropertyElement(XElement p, object obj)
        {
            string local = p.Name.LocalName;
            int dot = local.LastIndexOf('.');
            string name = local.Substring(dot + 1);
            Type owner = XamlLoader.ResolveType(p.Name.NamespaceName, local.Substring(0, dot));
            bool attached = owner != null && !owner.IsInstanceOfType(obj);
            object target = null;
            if (!attached && name == "Resources")
            {
                PropertyInfo rp = Property(obj.GetType(), "Resources");
                target = rp == null ? null : rp.GetValue(obj, null);
                if (target == null && rp != null && rp.GetSetMethod() != null)
                    rp.SetValue(obj, target = Activator.CreateInstance(rp.PropertyType), null);
            }
            else if (attached)
            {
                MethodInfo getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);
                if (getter != null && IsCollection(getter.ReturnType)) target = getter.Invoke(null, new[] { obj });
            }
            foreach (XNode node in p.Nodes())
            {
                object value;
                var c = node as XElement;
                if (c != null) value = Element(c, null);
                else if (node is XText && !string.IsNullOrWhiteSpace(((XText)node).Value)) value = Text((XText)node);
                else continue;
                bool whole = name == "Resources" && IsDictionary(value) && p.Elements().Count() == 1;
                if (target != null && IsDictionary(target) && !whole) AddResource(target, c, value);
                else if (target != null && !IsDictionary(target)) XamlValues.Add(target, value);
                else if (attached) Assign(p, obj, owner, name, value, null);
                else if (Set(p, obj, name, value)) continue;
                else if (whole && target is IDictionary)
                    foreach (DictionaryEntry entry in (IDictionary)value) ((IDictionary)target)[entry.Key] = entry.Value;
                else Skip((owner ?? obj.GetType()).Name + "." + name);
            }
        }

        /// <summary>"{Name a, k=v, k2={Inner x}}" split into the name and its arguments (a positional argument has a null key).</summary>
        static void Extension(string text, out string name, out List<KeyValuePair<string, string>> args)
        {
            string body = text.Trim().TrimStart('{');
            if (body.EndsWith("}")) body = body.Substring(0, body.Length - 1);
            int sp = 0;
            while (sp < body.Length && !char.IsWhiteSpace(body[sp]) && body[sp] != ',') sp++;
            name = body.Substring(0, sp);
            args = new List<KeyValuePair<string, string>>();
            int depth = 0, start = sp;
            bool quoted = false;
            for (int i = sp; i <= body.Length; i++)
            {
                char c = i < body.Length ? body[i] : ',';
                if (c == '\'') quoted = !quoted;
                else if (quoted) continue;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ',' && depth == 0)
                {
                    string arg = body.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (arg.Length == 0) continue;
                    int eq = arg.IndexOf('='), brace = arg.IndexOf('{');
                    if (eq > 0 && (brace < 0 || brace > eq))
                        args.Add(new KeyValuePair<string, string>(arg.Substring(0, eq).Trim(), arg.Substring(eq + 1).Trim().Trim('\'')));
                    else args.Add(new KeyValuePair<string, string>(null, arg.Trim('\'')));
                }
            }
        }

        object ExtensionValue(XElement e, string name, List<KeyValuePair<string, string>> args)
        {
            int colon = name.IndexOf(':');
            string local = name.Substring(colon + 1);
            bool x = colon > 0 && e.GetNamespaceOfPrefix(name.Substring(0, colon)) == XamlLoader.XNs;
            string first = args.Count > 0 ? args[0].Value : "";
            if (x && local == "Null") return null;
            if (x && local == "Type") return XamlLoader.ResolveType(e, first);
            // TemplateBinding gives no value here, so the property keeps its default; in
            // Silverlight it ties the property to the templated control's property.
            if (local == "TemplateBinding") return Ignored;
            Type relative = local == "RelativeSource" ? XamlLoader.ResolveType("", "RelativeSource") : null;
            if (relative != null)
            {
                object source = Activator.CreateInstance(relative);
                Set(e, source, "Mode", first);
                return source;
            }
            if (local == "StaticResource")
            {
                object found;
                if (FindResource(first, out found)) return found;
                throw Error(e, "Cannot find a resource with the key '" + first + "'", null);
            }
            // Any other markup extension leaves the member unset, whereas Silverlight either
            // applies the extension or fails the load.
            Skip("{" + name + "}");
            return Ignored;
        }

        bool FindResource(string key, out object found)
        {
            for (int i = parents.Count - 1; i >= 0; i--)
            {
                PropertyInfo p = Property(parents[i].GetType(), "Resources");
                if (p != null && TryGet(p.GetValue(parents[i], null), key, out found)) return true;
            }
            Type app = typeof(XamlLoader).Assembly.GetType("System.Windows.Application");
            PropertyInfo current = app == null ? null : app.GetProperty("Current", BindingFlags.Public | BindingFlags.Static);
            object application = current == null ? null : current.GetValue(null, null);
            PropertyInfo resources = application == null ? null : Property(application.GetType(), "Resources");
            found = null;
            return resources != null && TryGet(resources.GetValue(application, null), key, out found);
        }

        static bool TryGet(object dictionary, object key, out object found)
        {
            found = null;
            if (dictionary == null) return false;
            var d = dictionary as IDictionary;
            if (d != null)
            {
                if (!d.Contains(key)) return false;
                found = d[key];
                return true;
            }
            MethodInfo contains = dictionary.GetType().GetMethod("Contains", new[] { typeof(object) }) ?? dictionary.GetType().GetMethod("Contains", new[] { typeof(string) });
            PropertyInfo item = dictionary.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            if (contains == null || item == null || !(bool)contains.Invoke(dictionary, new[] { key })) return false;
            found = item.GetValue(dictionary, new[] { key });
            return true;
        }

        /// <summary>{Binding ...}: a System.Windows.Data.Binding set with BindingOperations.SetBinding where the stand-in has both; otherwise left out.</summary>
        void Bind(XElement e, object obj, Type owner, string name, List<KeyValuePair<string, string>> args)
        {
            Type bindingType = typeof(XamlLoader).Assembly.GetType("System.Windows.Data.Binding");
            DependencyProperty dp = obj is DependencyObject ? DependencyProperty.Find(owner, name) : null;
            Type operations = typeof(XamlLoader).Assembly.GetType("System.Windows.Data.BindingOperations");
            MethodInfo setBinding = operations == null ? null : operations.GetMethods().FirstOrDefault(m => m.Name == "SetBinding" && m.GetParameters().Length == 3);
            PropertyInfo holder = owner.IsInstanceOfType(obj) ? Property(obj.GetType(), name) : null;
            bool direct = bindingType != null && holder != null && holder.PropertyType.IsAssignableFrom(bindingType)
                && (holder.PropertyType != typeof(object) || obj.GetType().Name == "Setter");
            if (bindingType == null || !direct && (dp == null || setBinding == null)) { Skip("{Binding} on " + owner.Name + "." + name); return; }
            object binding = Activator.CreateInstance(bindingType);
            foreach (var arg in args)
            {
                object value = arg.Value;
                if (arg.Value.StartsWith("{"))
                {
                    string ext;
                    List<KeyValuePair<string, string>> inner;
                    Extension(arg.Value, out ext, out inner);
                    value = ExtensionValue(e, ext, inner);
                    if (value == Ignored) continue;
                }
                if (!Set(e, binding, arg.Key ?? "Path", value)) Skip("Binding." + arg.Key);
            }
            // a property that holds a binding (DataGridTextColumn.Binding, a Setter's Value) takes the Binding itself
            if (direct) holder.SetValue(obj, binding, null);
            else setBinding.Invoke(null, new[] { obj, dp, binding });
        }
    }
}
