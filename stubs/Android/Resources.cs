// Stand-in for Android's resource system (aapt's R class lookups, values/*.xml, layout inflation)
// and for the SharedPreferences file: reads the app's src/Resources files copied beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Newtonsoft.Json;

namespace Android.StandIn
{
    public class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        public readonly string Folder;
        public readonly string PackageName;

        public ResourceTable(Assembly app)
        {
            Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in resource.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    var key = kind.Name.ToLowerInvariant() + "/" + f.Name;
                    _names[(int)f.GetValue(null)] = key;
                    _ids[key] = (int)f.GetValue(null);
                }
            foreach (var file in Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    _values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = Unescape(e.Value);
            var manifest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties", "AndroidManifest.xml");
            PackageName = (string)XDocument.Load(manifest).Root.Attribute("package");
        }

        private static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

        /// <summary>"kind/name" of a resource id, e.g. "id/city" or "drawable/day113".</summary>
        public string Name(int id) => _names.TryGetValue(id, out var n) ? n : null;
        public string ShortName(int id) => Name(id)?.Split('/')[1];

        public int Id(string kindSlashName)
        {
            if (_ids.TryGetValue(kindSlashName, out var id)) return id;
            throw new Content.Res.Resources.NotFoundException("no resource " + kindSlashName);
        }

        /// <summary>The text of a string or colour resource, as Resources.GetString gives it.</summary>
        public string Value(int id)
        {
            var name = Name(id) ?? throw new Content.Res.Resources.NotFoundException("resource id 0x" + id.ToString("x"));
            if (_values.TryGetValue(name, out var v)) return v;
            throw new Content.Res.Resources.NotFoundException(name);
        }

        /// <summary>Resolves "@string/x" to its text; other text is returned as it is.</summary>
        public string Text(string attr) => attr != null && attr.StartsWith("@string/") ? Value(Id("string/" + attr.Substring(8))) : attr;

        public XElement Layout(int id)
        {
            var name = Name(id);
            if (name == null || !name.StartsWith("layout/")) throw new Content.Res.Resources.NotFoundException("layout 0x" + id.ToString("x"));
            return XDocument.Load(Path.Combine(Folder, "layout", name.Substring(7) + ".xml")).Root;
        }

        public XElement Xml(string folder, string name) => XDocument.Load(Path.Combine(Folder, folder, name + ".xml")).Root;
    }

    /// <summary>The default SharedPreferences file of the app, kept in the device's data folder.</summary>
    public class PreferenceStore : Java.Lang.Object, ISharedPreferences
    {
        private readonly string _file;
        private readonly Dictionary<string, object> _values;

        public PreferenceStore(string file)
        {
            _file = file;
            _values = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file))
                : new Dictionary<string, object>();
        }

        private T Get<T>(string key, T defValue)
        {
            // A stored value of another type is converted here, so GetInt on a stored "5" gives 5;
            // Android throws ClassCastException instead.
            lock (_values) return _values.TryGetValue(key, out var v) ? (T)Convert.ChangeType(v, typeof(T)) : defValue;
        }

        public string GetString(string key, string defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly PreferenceStore _store;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            public Editor(PreferenceStore store) { _store = store; }
            public ISharedPreferencesEditor PutString(string key, string value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { _changes[key] = value; return this; }

            /// <summary>
            /// Always returns true, because a failed write throws here, whereas Android's commit
            /// returns false.
            /// </summary>
            public bool Commit()
            {
                lock (_store._values)
                {
                    foreach (var c in _changes) _store._values[c.Key] = c.Value;
                    File.WriteAllText(_store._file, JsonConvert.SerializeObject(_store._values));
                }
                return true;
            }
        }
    }

    /// <summary>The attributes of a layout element, handed to a view's (Context, IAttributeSet) constructor.</summary>
    public class XmlAttributes : Java.Lang.Object, IAttributeSet
    {
        public readonly XElement Element;
        public XmlAttributes(XElement element) { Element = element; }
        public string Android(string name) => (string)Element.Attribute(ResourceTable.AndroidNs + name);
        public string App(string name) => (string)Element.Attribute(ResourceTable.AppNs + name);
    }
}

namespace Android.Views
{
    using Android.StandIn;
    using Android.Widget;

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;
        private LayoutInflater(Context context) { _context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot = true)
        {
            var view = resource == Android.Resource.Layout.SimpleListItem1
                ? new TextView(_context) { Id = Android.Resource.Id.Text1 }
                : Create(_context.Phone.Res.Layout(resource));
            // Returns the inflated view even when it is attached to root; Android's Inflate
            // returns root in that case.
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }

        private View Create(System.Xml.Linq.XElement e)
        {
            var attrs = new XmlAttributes(e);
            var type = ViewType(e.Name.LocalName);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? Activator.CreateInstance(type, _context, attrs)
                : Activator.CreateInstance(type, _context));
            var id = attrs.Android("id");
            if (id != null) view.Id = _context.Phone.Res.Id("id/" + id.Substring(id.IndexOf('/') + 1));
            var visibility = attrs.Android("visibility");
            if (visibility != null) view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            view.OnInflate(attrs);
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Create(child));
            return view;
        }

        private Type ViewType(string name)
        {
            if (!name.Contains(".")) name = (name == "View" || name == "ViewGroup" ? "Android.Views." : "Android.Widget.") + name;
            if (name.StartsWith("com.google.")) name = name.Substring(11);
            var type = new[] { typeof(View).Assembly, _context.Phone.App }.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
            return type ?? throw new InflateException("unknown view " + name);
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }
}
