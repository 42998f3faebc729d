// Stand-in for the phone's XAML loader (Application.LoadComponent): fills a component from the .xaml
// embedded in its assembly, as far as the app's views use it. Nothing is drawn.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        // "/Assembly Name;component/Path/File.xaml", or null where the assembly or the file isn't there.
        internal static Stream Open(Uri uri)
        {
            string[] parts = Uri.UnescapeDataString(uri.OriginalString).TrimStart('/').Split(";component/");
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0])?.GetManifestResourceStream(parts[1]);
        }

        internal static void Load(object component, Stream xaml)
        {
            Fill(component, XElement.Load(xaml), component, component as FrameworkElement, null);
        }

        private static object Create(XElement element, object component, FrameworkElement scope, object item)
        {
            if (element.Name.LocalName == "DataTemplate")
            {
                XElement content = element.Elements().Single();
                return new DataTemplate { Build = i => Create(content, component, scope, i) };
            }
            object o = Activator.CreateInstance(TypeOf(element.Name));
            Fill(o, element, component, scope, item);
            return o;
        }

        private static void Fill(object o, XElement element, object component, FrameworkElement scope, object item)
        {
            if (o is Timeline timeline)
                timeline.Scope = scope;
            if (element.Attribute(X + "Name") is XAttribute name)
                scope.Names[name.Value] = o;
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
            {
                // Only the plain {Binding Property} form is understood, read once from the
                // template's item. The value is not updated when the item changes. A binding
                // outside a DataTemplate throws here, because item is null, whereas Silverlight
                // would read the DataContext.
                object value = a.Value.StartsWith("{Binding ") ? item.GetType().GetProperty(a.Value[9..^1]).GetValue(item) : a.Value;
                Set(o, a.Name.Namespace == XNamespace.None ? Presentation + a.Name.LocalName : a.Name, value, component);
            }
            foreach (XElement child in element.Elements())
            {
                // A property element (<Grid.RowDefinitions>) or the content: Children, Items or Content.
                string[] parts = child.Name.LocalName.Split('.');
                PropertyInfo p = parts.Length == 1
                    ? o.GetType().GetProperty("Children") ?? o.GetType().GetProperty("Items") ?? o.GetType().GetProperty("Content")
                    : o.GetType().GetProperty(parts[1]);
                foreach (XElement e in parts.Length == 1 ? new[] { child } : child.Elements())
                {
                    object value = Create(e, component, scope, item);
                    object current = p?.GetValue(o);
                    if (p == null)
                        Set(o, child.Name, value, component);
                    else if (current is IDictionary resources)
                        resources[(string)e.Attribute(X + "Key") ?? (string)e.Attribute(X + "Name")] = value;
                    else if (current is IList list)
                        list.Add(value);
                    else
                        p.SetValue(o, value);
                }
            }
        }

        // An attached property (Grid.Row), an event wired to the component's handler, or a property.
        private static void Set(object o, XName name, object value, object component)
        {
            string[] parts = name.LocalName.Split('.');
            if (parts.Length == 2)
            {
                MethodInfo set = TypeOf(name.Namespace + parts[0]).GetMethod("Set" + parts[1]);
                set.Invoke(null, new[] { o, Convert(value, set.GetParameters()[1].ParameterType) });
                return;
            }
            EventInfo e = o.GetType().GetEvent(name.LocalName);
            if (e != null)
            {
                e.AddEventHandler(o, Delegate.CreateDelegate(e.EventHandlerType, component, (string)value));
                return;
            }
            PropertyInfo p = o.GetType().GetProperty(name.LocalName) ?? throw new InvalidOperationException(o.GetType() + " has no " + name.LocalName);
            p.SetValue(o, Convert(value, p.PropertyType));
        }

        private static object Convert(object value, Type type)
        {
            // Markup extensions other than Binding, such as StaticResource, are not resolved here.
            // Their text reaches the type converter as it stands.
            if (!(value is string s) || type == typeof(object) || type == typeof(string))
                return value;
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(PropertyPath))
                return new PropertyPath(s);
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(s);
        }

        // The presentation namespace maps to the System.Windows namespaces, clr-namespace to the one it names.
        private static Type TypeOf(XName name)
        {
            Assembly platform = typeof(Xaml).Assembly;
            if (name.Namespace == Presentation)
                return platform.GetTypes().First(t => t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            return platform.GetType(name.NamespaceName.Split(';')[0].Replace("clr-namespace:", "") + "." + name.LocalName, true);
        }
    }
}
