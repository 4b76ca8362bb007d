// Stand-in for Mono.Android's Android.Content (Context, Intent), Android.Content.PM (the package's name and
// version from the app's AndroidManifest.xml) and Android.Content.Res (the app's resources: the ids of its R
// class, the values XML next to the app assembly, layouts, assets, colours).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    /// <summary>
    /// What every context shares on this phone: the one app's resources, assets, files and activity stack.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public AssetManager Assets => AssetManager.Shared;

        public Resources Resources => Resources.Shared;

        public PackageManager PackageManager => PackageManager.Shared;

        public string PackageName => ResourceTable.Package;

        public ContentResolver ContentResolver => ContentResolver.Shared;

        public Java.IO.File FilesDir => new Java.IO.File(AndroidDevice.DataDir);

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// Any name other than the notification service gives null here, whereas Android returns a
        /// service object for each of its system service names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? NotificationManager.Shared : null;

        public void StartActivity(Intent intent) => ActivityStack.Start(intent);

        /// <summary>
        /// Reads the app's own attributes (res-auto) listed by a styleable, e.g. local:fontPath.
        /// </summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
        {
            // Only attributes in the res-auto namespace are read, and only @string references are
            // resolved; defStyleAttr, defStyleRes and the theme are ignored. Android falls back to
            // style and theme values.
            var values = attrs.Select(id => ResourceTable.Name("attr", id)).Select(name =>
                name == null ? null : ResourceTable.Resolve(set?.GetAttributeValue(XmlAttributeSet.AutoNs, name)));
            return new TypedArray(values.ToArray());
        }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Shared = new ContentResolver();
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    /// <summary>
    /// Starts an activity of the app (a component type) or asks the phone to show something (an action).
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        internal readonly Type Component;
        internal string MimeType;
        internal Intent ChooserTarget;

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; }

        public ActivityFlags Flags { get; set; }

        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, Bundle value)
        {
            (Extras ??= new Bundle()).PutBundle(name, value);
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetType(string type)
        {
            // Data is kept here, whereas Android's setType clears any data set before.
            MimeType = type;
            return this;
        }

        /// <summary>
        /// The title is dropped here, whereas Android passes it to the chooser as its title extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent("android.intent.action.CHOOSER") { ChooserTarget = target };
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Shared = new PackageManager();

        /// <summary>
        /// packageName and flags are ignored, so any name gives this app's version. Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = ResourceTable.VersionName };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();

        /// <summary>
        /// `name` may be "entry", "type/entry" or "package:type/entry"; 0 when there is no such resource.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            name = name.Substring(name.IndexOf(':') + 1);
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            return ResourceTable.Id(defType, name);
        }

        public string GetString(int id) =>
            ResourceTable.Value("string", ResourceTable.Name("string", id)) ?? throw NotFound(id);

        public Color GetColor(int id) =>
            new Color(ResourceTable.ParseColor("@color/" + ResourceTable.Name("color", id)) ?? throw NotFound(id));

        /// <summary>
        /// Android throws Resources.NotFoundException with this message; here it is a plain
        /// Java.Lang.Exception.
        /// </summary>
        private static Java.Lang.Exception NotFound(int id) => new Java.Lang.Exception($"Resource ID #0x{id:x}");
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Shared = new AssetManager();

        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));

        internal bool Exists(string fileName) => File.Exists(PathOf(fileName));

        private static string PathOf(string fileName) => System.IO.Path.Combine(AndroidDevice.AppDir, "Assets", fileName);
    }

    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] values;

        internal TypedArray(string[] values)
        {
            this.values = values;
        }

        public string GetString(int index) => values[index];

        /// <summary>
        /// Does nothing here, whereas Android hands the array back to a pool and throws if it is
        /// recycled twice.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] states;
        private readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states;
            this.colors = colors;
        }

        /// <summary>
        /// The colour of the first empty state set, else the first colour.
        /// </summary>
        public int DefaultColor
        {
            get
            {
                int index = Array.FindIndex(states, s => s.Length == 0);
                return colors.Length == 0 ? 0 : colors[Math.Max(0, index)];
            }
        }
    }

    /// <summary>
    /// The app's resources: ids by name and names by id from its R class (found through the assembly's
    /// ResourceDesignerAttribute, names matched case-insensitively), values from
    /// Resources/values[-lang]/*.xml, layouts from Resources/layout, package and version from the manifest.
    /// </summary>
    internal static class ResourceTable
    {
        private static readonly object gate = new object();
        private static readonly ConcurrentDictionary<string, XElement> parsedLayouts = new ConcurrentDictionary<string, XElement>();
        private static Dictionary<string, int> ids;
        private static Dictionary<string, string> names;
        private static Dictionary<string, string> values;
        private static Dictionary<string, string> layouts;
        private static int nextId = 0x7f0f0000;

        private static string package, versionName;

        internal static string Package
        {
            get
            {
                Load();
                return package;
            }
        }

        internal static string VersionName
        {
            get
            {
                Load();
                return versionName;
            }
        }

        internal static int Id(string type, string name)
        {
            Load();
            lock (gate)
                return ids.GetValueOrDefault(Key(type, name));
        }

        internal static string Name(string type, int id)
        {
            Load();
            lock (gate)
                return names.GetValueOrDefault(type + "/" + id);
        }

        internal static string Value(string type, string name)
        {
            Load();
            return name == null ? null : values.GetValueOrDefault(Key(type, name));
        }

        /// <summary>
        /// The id of "@+id/x" or "@id/x", made up if the R class lacks it.
        /// </summary>
        internal static int IdFor(string reference)
        {
            string name = reference.Substring(reference.IndexOf('/') + 1);
            int id = Id("id", name);
            if (id != 0)
                return id;
            lock (gate)
            {
                id = nextId++;
                ids[Key("id", name)] = id;
                names["id/" + id] = name;
                return id;
            }
        }

        internal static string Resolve(string value) =>
            value != null && value.StartsWith("@string/") ? Value("string", value.Substring(8)) : value;

        internal static int? ParseColor(string value)
        {
            if (value != null && value.StartsWith("@color/"))
                return ParseColor(Value("color", value.Substring(7)));
            if (value == null || !value.StartsWith("#"))
                return null;
            string hex = value.Substring(1);
            if (hex.Length <= 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            return int.TryParse(hex, NumberStyles.HexNumber, null, out int argb) ? argb : null;
        }

        internal static XElement Layout(int id)
        {
            string name = Name("layout", id);
            string file = name == null ? null : layouts.GetValueOrDefault(name.ToLowerInvariant());
            if (file == null)
                throw new Java.Lang.Exception($"Resource ID #0x{id:x} is not a layout");
            return parsedLayouts.GetOrAdd(file, f => XDocument.Load(f).Root);
        }

        /// <summary>
        /// Lower-casing makes lookups case-insensitive here, whereas Android matches resource names
        /// exactly.
        /// </summary>
        private static string Key(string type, string name) => (type + "/" + name).ToLowerInvariant();

        private static void Load()
        {
            lock (gate)
            {
                if (ids != null)
                    return;
                ids = new Dictionary<string, int>();
                names = new Dictionary<string, string>();
                Assembly app = AndroidDevice.AppAssembly;
                var designer = app?.GetCustomAttribute<ResourceDesignerAttribute>();
                Type r = designer == null ? null : app.GetType(designer.FullName);
                foreach (Type nested in r?.GetNestedTypes() ?? Type.EmptyTypes)
                {
                    string type = nested.Name.ToLowerInvariant() switch { "attribute" => "attr", "dimension" => "dimen", var t => t };
                    foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int id = (int)field.GetValue(null);
                        ids[Key(type, field.Name)] = id;
                        names.TryAdd(type + "/" + id, field.Name);
                    }
                }
                string res = System.IO.Path.Combine(AndroidDevice.AppDir ?? ".", "Resources");
                values = new Dictionary<string, string>();
                // Strings are chosen once, at first use, and by language only. Android also
                // matches region and other qualifiers, and follows later locale changes.
                foreach (string dir in new[] { "values", "values-" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName })
                    foreach (string file in Files(System.IO.Path.Combine(res, dir)))
                        foreach (XElement element in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                            values[Key(element.Name.LocalName, element.Attribute("name").Value)] = Unescape(element.Value);
                layouts = Files(System.IO.Path.Combine(res, "layout"))
                    .ToDictionary(f => System.IO.Path.GetFileNameWithoutExtension(f).ToLowerInvariant());
                string manifest = System.IO.Path.Combine(AndroidDevice.AppDir ?? ".", "Properties", "AndroidManifest.xml");
                XElement root = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
                package = root?.Attribute("package")?.Value ?? app?.GetName().Name.ToLowerInvariant();
                versionName = root?.Attribute(XName.Get("versionName", XmlAttributeSet.AndroidNs))?.Value ?? "1.0";
            }
        }

        private static string[] Files(string dir) => Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : Array.Empty<string>();

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[^1] == '"')
                text = text[1..^1];
            return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }
    }
}
