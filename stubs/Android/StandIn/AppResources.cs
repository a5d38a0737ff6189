// Stand-in for Android's resource system: the app's Resource ids, its layouts, strings and manifest, and layout inflation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace StandIn
{
    internal sealed class AppResources
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Assembly m_app;
        private readonly Dictionary<string, Dictionary<string, int>> m_ids = new Dictionary<string, Dictionary<string, int>>();
        private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();

        internal XElement Manifest { get; }

        internal AppResources(Assembly app)
        {
            m_app = app;
            Type resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (Type kind in resource.GetNestedTypes())
            {
                m_ids[kind.Name] = kind.GetFields().Where(f => f.IsLiteral).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
            }
            m_ids["Layout"]["SimpleListItemActivated1"] = Android.Resource.Layout.SimpleListItemActivated1;
            m_ids["Id"]["text1"] = Android.Resource.Id.Text1;
            XElement strings = Load("values/strings.xml");
            foreach (XElement s in strings?.Elements("string") ?? Enumerable.Empty<XElement>())
            {
                m_strings[(string)s.Attribute("name")] = s.Value;
            }
            Manifest = Load("AndroidManifest.xml");
        }

        internal string NameOf(string kind, int id)
        {
            return m_ids.TryGetValue(kind, out var map) ? map.FirstOrDefault(p => p.Value == id).Key : null;
        }

        internal int IdOf(string kind, string name)
        {
            return m_ids[kind].TryGetValue(name, out int id) ? id : throw new InvalidOperationException($"no {kind} named {name}");
        }

        internal string GetString(int id)
        {
            string name = NameOf("String", id);
            // A missing string throws InvalidOperationException here, where Android throws
            // Resources.NotFoundException.
            return name != null && m_strings.TryGetValue(name, out string text) ? text : throw new InvalidOperationException($"no string resource {id}");
        }

        internal string ApplicationLabel => (string)Manifest?.Element("application")?.Attribute(AndroidNs + "label") ?? "";

        internal string ManifestValue(string attribute)
        {
            return (string)Manifest?.Attribute(AndroidNs + attribute);
        }

        private XElement Load(string name)
        {
            using (Stream stream = m_app.GetManifestResourceStream(name))
            {
                return stream == null ? null : XElement.Load(stream);
            }
        }

        internal View Inflate(int layoutId, Context context)
        {
            if (layoutId == Android.Resource.Layout.SimpleListItemActivated1)
            {
                // The platform list item becomes a bare TextView with the text1 id and none of
                // Android's styling.
                return new Android.Widget.TextView(context) { Id = Android.Resource.Id.Text1 };
            }
            string name = NameOf("Layout", layoutId) ?? throw new InvalidOperationException($"no layout {layoutId}");
            XElement root = Load("layout/" + name + ".xml") ?? throw new InvalidOperationException($"layout {name}.xml is not in the app");
            return Create(root, context);
        }

        private static readonly Dictionary<string, Type> s_javaNames = new Dictionary<string, Type>
        {
            ["android.support.v7.widget.RecyclerView"] = typeof(Android.Support.V7.Widget.RecyclerView),
            ["com.google.android.gms.maps.MapFragment"] = typeof(Android.Gms.Maps.MapFragment),
        };

        private View Create(XElement element, Context context)
        {
            string tag = element.Name.LocalName;
            if (tag == "fragment")
            {
                // Only fragment classes listed in s_javaNames can be inflated; any other throws
                // KeyNotFoundException, whereas Android loads the class by name.
                Type fragmentType = s_javaNames[(string)element.Attribute("class") ?? (string)element.Attribute(AndroidNs + "name")];
                var fragment = (Android.App.Fragment)Activator.CreateInstance(fragmentType);
                fragment.Id = Id(element);
                (context as Android.App.Activity)?.FragmentManager.Add(fragment);
                fragment.View.Id = fragment.Id;
                return fragment.View;
            }
            Type type = s_javaNames.TryGetValue(tag, out Type t) ? t
                : typeof(View).Assembly.GetTypes().FirstOrDefault(x => x.Name == tag && typeof(View).IsAssignableFrom(x))
                ?? throw new InvalidOperationException($"no view class {tag}");
            var view = (View)Activator.CreateInstance(type, context);
            view.Id = Id(element);
            // Only visibility, a @drawable background, text, hint and a textPassword inputType are
            // applied; Android's inflater applies every attribute, including sizes and layout
            // parameters.
            string visibility = (string)element.Attribute(AndroidNs + "visibility");
            if (visibility != null)
            {
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            string background = (string)element.Attribute(AndroidNs + "background");
            if (background != null && background.StartsWith("@drawable/"))
            {
                view.SetBackgroundResource(IdOf("Drawable", background.Substring(10)));
            }
            if (view is Android.Widget.TextView text)
            {
                text.Text = Text((string)element.Attribute(AndroidNs + "text"));
                text.Hint = Text((string)element.Attribute(AndroidNs + "hint"));
                if ((string)element.Attribute(AndroidNs + "inputType") == "textPassword")
                {
                    text.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
                }
            }
            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    group.AddView(Create(child, context));
                }
            }
            return view;
        }

        private int Id(XElement element)
        {
            string id = (string)element.Attribute(AndroidNs + "id");
            return id == null ? 0 : IdOf("Id", id.Substring(id.IndexOf('/') + 1));
        }

        private string Text(string value)
        {
            if (value != null && value.StartsWith("@string/"))
            {
                // An unknown @string name throws KeyNotFoundException here instead of
                // Resources.NotFoundException.
                return m_strings[value.Substring(8)];
            }
            return value ?? "";
        }
    }
}
