// Stand-in of Silverlight's run-time XAML parser (Application.LoadComponent): builds the stand-in elements,
// sets the attributes they have, wires events to the root object, fills content, registers x:Name and keeps
// DataTemplates and {Binding} paths. Theme resources, layout and styling attributes are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace PhoneStub
{
    public static class Xaml
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Documents", "System.Windows.Controls.Primitives" };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>The app's assembly: the one whose resources hold the .xaml files.</summary>
        public static Assembly AppAssembly { get; set; }

        internal static string ReadResource(string path)
        {
            path = path.TrimStart('/');
            int c = path.IndexOf(";component/", StringComparison.Ordinal);
            if (c >= 0) path = path.Substring(c + 11);
            using (var s = AppAssembly.GetManifestResourceStream(path))
            {
                if (s == null) throw new InvalidOperationException("No XAML resource " + path);
                using (var r = new StreamReader(s)) return r.ReadToEnd();
            }
        }

        public static void LoadComponent(object component, Uri uri)
        {
            if (AppAssembly == null) AppAssembly = component.GetType().Assembly;
            var doc = XDocument.Parse(ReadResource(uri.OriginalString));
            Build(doc.Root, component, component);
        }

        /// <summary>Creates the page class that the .xaml at this path names in x:Class.</summary>
        internal static PhoneApplicationPage CreatePage(string path)
        {
            var doc = XDocument.Parse(ReadResource(path));
            var cls = (string)doc.Root.Attribute(X + "Class");
            return (PhoneApplicationPage)Activator.CreateInstance(AppAssembly.GetType(cls, true));
        }

        static Type FindType(XName name)
        {
            string key = name.ToString();
            if (typeCache.TryGetValue(key, out var cached)) return cached;
            string ns = name.NamespaceName;
            // Only a clr-namespace xmlns narrows the search; any other namespace, whatever it is,
            // searches the same fixed list of namespaces in these three assemblies, and the first
            // match wins.
            IEnumerable<string> candidates = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring(14).Split(';')[0] }
                : DefaultNamespaces;
            Type found = null;
            foreach (var asm in new[] { typeof(Xaml).Assembly, AppAssembly, typeof(object).Assembly })
                foreach (var n in candidates)
                    if (found == null && asm != null) found = asm.GetType(n + "." + name.LocalName);
            if (found == null) throw new InvalidOperationException("XAML: unknown element " + key);
            return typeCache[key] = found;
        }

        /// <summary>Builds the element; root is the object whose methods take the events and whose scope takes the names.</summary>
        internal static object Build(XElement el, object root, object instance)
        {
            var names = new Dictionary<string, object>();
            var obj = instance;
            if (obj == null) obj = Value(el, root, names);
            else Fill(el, obj, root, names);
            if (obj is FrameworkElement scope) scope.names = names;
            return obj;
        }

        static void Fill(XElement el, object obj, object root, Dictionary<string, object> names)
        {
            var type = obj.GetType();
            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                if (a.Name == X + "Name" || (a.Name.LocalName == "Name" && a.Name.Namespace == XNamespace.None))
                {
                    names[a.Value] = obj;
                    var np = type.GetProperty("Name");
                    if (np != null && np.CanWrite) np.SetValue(obj, a.Value);
                    continue;
                }
                // Attached properties such as Grid.Row, and attributes in other namespaces, are
                // dropped here, where Silverlight's parser would set them.
                if (a.Name.Namespace != XNamespace.None || a.Name.LocalName.Contains('.')) continue;
                var ev = type.GetEvent(a.Name.LocalName);
                if (ev != null)
                {
                    var m = root.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (m == null) throw new InvalidOperationException("XAML: no handler " + a.Value + " on " + root.GetType().Name);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, m));
                    continue;
                }
                var p = type.GetProperty(a.Name.LocalName);
                if (p == null || !p.CanWrite) continue;
                string v = a.Value;
                if (v.StartsWith("{Binding"))
                {
                    var path = v.Substring(8).TrimEnd('}').Trim();
                    if (path.StartsWith("Path=")) path = path.Substring(5);
                    // Only the path is kept; Mode, Converter, ElementName and any other binding
                    // settings are discarded.
                    path = path.Split(',')[0].Trim();
                    ((FrameworkElement)obj).bindings.Add(new KeyValuePair<PropertyInfo, string>(p, path));
                    continue;
                }
                if (v.StartsWith("{StaticResource ") && names.TryGetValue("resource:" + v.Substring(16).TrimEnd('}').Trim(), out var res)
                    && p.PropertyType.IsInstanceOfType(res)) { p.SetValue(obj, res); continue; }
                // Any other markup extension, including a StaticResource not declared in this
                // document's resources, leaves the property unset, where Silverlight would resolve
                // it or fail the load.
                if (v.StartsWith("{")) continue;
                var value = Convert(v, p.PropertyType);
                // Text that fails to parse, or whose target type Convert does not handle, becomes
                // null and leaves a value-typed property untouched, where Silverlight's parser
                // would convert it or raise a parse error.
                if (value != null || !p.PropertyType.IsValueType) p.SetValue(obj, value);
            }
            var content = ContentProperty(type);
            foreach (var node in el.Nodes())
            {
                if (node is XText t && content != null && !string.IsNullOrWhiteSpace(t.Value))
                {
                    Add(obj, content, t.Value.Trim());
                    continue;
                }
                var child = node as XElement;
                if (child == null) continue;
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    var prop = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                    var owner = FindType(XName.Get(child.Name.LocalName.Substring(0, dot), child.Name.NamespaceName));
                    foreach (var inner in child.Elements())
                    {
                        var value = Value(inner, root, names);
                        if (prop != null && prop.PropertyType == typeof(ResourceDictionary))
                        {
                            names["resource:" + (string)inner.Attribute(X + "Key")] = value;
                            continue;
                        }
                        if (prop != null && owner.IsAssignableFrom(type)) Add(obj, prop, value);
                        else
                        {
                            var setter = owner.GetMethod("Set" + child.Name.LocalName.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public);
                            if (setter != null) setter.Invoke(null, new[] { obj, value });
                        }
                    }
                    continue;
                }
                if (content != null) Add(obj, content, Value(child, root, names));
            }
        }

        static object Value(XElement el, object root, Dictionary<string, object> names)
        {
            if (el.Name.LocalName == "DataTemplate")
                return new DataTemplate { element = el.Elements().First(), root = root };
            var type = FindType(el.Name);
            if (type == typeof(string)) return el.Value;
            var obj = Activator.CreateInstance(type);
            Fill(el, obj, root, names);
            return obj;
        }

        static void Add(object obj, PropertyInfo prop, object value)
        {
            if (typeof(IList).IsAssignableFrom(prop.PropertyType) && !(value is IList) && prop.GetValue(obj) is IList list)
                list.Add(value);
            else if (prop.CanWrite)
                prop.SetValue(obj, value);
        }

        static PropertyInfo ContentProperty(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (a != null) return t.GetProperty(a.Name);
            }
            return null;
        }

        /// <summary>Converts attribute text or a bound value to the property's type.</summary>
        internal static object Convert(object v, Type t)
        {
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            string s = v.ToString();
            try
            {
                if (u == typeof(string) || u == typeof(object)) return s;
                if (u.IsEnum) return Enum.Parse(u, s, true);
                if (u == typeof(bool)) return bool.Parse(s);
                if (u == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
                if (u == typeof(int)) return int.Parse(s, CultureInfo.InvariantCulture);
                if (u == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                if (u == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
                if (typeof(System.Windows.Media.ImageSource).IsAssignableFrom(u))
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            }
            catch (FormatException) { }
            return null;
        }
    }
}
