// Stand-in for Mono.Android's Android.Graphics (no pixels: a Canvas records the texts and lines drawn on its
// Bitmap), Android.Graphics.Drawables (a drawable is its resource name) and Android.Media.MediaPlayer
// (downloads the sound, "plays" it for its duration and reports completion).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.OS;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => $"#{argb & 0xFFFFFF:X6}";
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public sealed class Typeface : Java.Lang.Object
    {
        private string asset;

        public TypefaceStyle Style { get; private set; }

        /// <summary>
        /// Throws when the font is not among the app's assets, as Android does.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!mgr.Exists(path))
                throw new Java.Lang.Exception("Font asset not found " + path);
            return new Typeface { asset = path };
        }

        internal Typeface WithStyle(TypefaceStyle style) => new Typeface { asset = asset, Style = style };
    }

    /// <summary>
    /// Keeps what was drawn on it: texts with their positions, and the number of lines.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal readonly List<(string Text, float X, float Y)> Texts = new List<(string, float, float)>();
        internal int Lines;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            return new Bitmap();
        }

        public enum Config
        {
            Alpha8,
            Rgb565,
            Argb4444,
            Argb8888
        }
    }

    public class Canvas : Java.Lang.Object
    {
        internal readonly Bitmap Target;

        public Canvas() : this(new Bitmap())
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Target = bitmap;
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            foreach (var (text, x, y) in bitmap.Texts)
                Target.Texts.Add((text, x + left, y + top));
            Target.Lines += bitmap.Lines;
        }

        public void DrawPath(Path path, Paint paint) => Target.Lines += path.Segments;

        public void DrawText(string text, float x, float y, Paint paint) => Target.Texts.Add((text, x, y));

        /// <summary>
        /// Save always returns 1 and Restore does nothing here. On Android, Save returns the
        /// growing save count, and a Restore without a matching Save throws.
        /// </summary>
        public int Save() => 1;

        public void Restore()
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public bool Dither { get; set; }

        public Join StrokeJoin { get; set; }

        public Cap StrokeCap { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }

        public int Alpha { get; set; }

        /// <summary>
        /// Only the alpha is kept and the colour channels are dropped here, whereas Android sets
        /// the paint's colour from all four values.
        /// </summary>
        public void SetARGB(int a, int r, int g, int b) => Alpha = a;

        public void SetStyle(Style style)
        {
        }

        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public enum Join
        {
            Miter,
            Round,
            Bevel
        }

        public enum Cap
        {
            Butt,
            Round,
            Square
        }
    }

    public class Path : Java.Lang.Object
    {
        internal int Segments;

        public void Reset() => Segments = 0;

        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y) => Segments++;
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Content.Res;

    /// <summary>
    /// An image resource, known by its name (e.g. piktogram_play).
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
        internal readonly string Name;

        private Drawable(string name)
        {
            Name = name;
        }

        internal static Drawable FromId(int id) =>
            (ResourceTable.Name("drawable", id) ?? ResourceTable.Name("mipmap", id)) is string name ? new Drawable(name) : null;

        /// <summary>
        /// "@drawable/x" or "@mipmap/x" from a layout; colours are not drawables here.
        /// </summary>
        internal static Drawable FromReference(string reference) =>
            reference != null && (reference.StartsWith("@drawable/") || reference.StartsWith("@mipmap/"))
                ? new Drawable(reference.Substring(reference.IndexOf('/') + 1))
                : null;
    }
}

namespace Android.Media
{
    /// <summary>
    /// PrepareAsync downloads the URL; Start "plays" for bytes × 8 / bitrate seconds (bitrate from the
    /// first MPEG-1 Layer III frame header, else 128 kbit/s), then raises Completion on the UI thread.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        internal static readonly List<MediaPlayer> Players = new List<MediaPlayer>();
        private static readonly HttpClient http = new HttpClient();
        private static readonly int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        internal string Source;
        private byte[] sound;
        private int generation;

        public MediaPlayer()
        {
            lock (Players)
                Players.Add(this);
        }

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }

        public void SetDataSource(string path) => Source = path;

        public void PrepareAsync()
        {
            int current = generation;
            string url = Source;
            Task.Run(async () =>
            {
                try
                {
                    byte[] bytes = await http.GetByteArrayAsync(url);
                    Post(current, () =>
                    {
                        sound = bytes;
                        Prepared?.Invoke(this, EventArgs.Empty);
                    });
                }
                catch (Exception)
                {
                    // A source that can't be had never prepares, as no one listens for errors.
                }
            });
        }

        public void Start()
        {
            IsPlaying = true;
            int current = generation;
            // Start before the download arrives plays for zero seconds and then completes here.
            // Android reports an error for Start on a player that is not prepared.
            double seconds = (sound?.Length ?? 0) * 8.0 / (Bitrate(sound ?? Array.Empty<byte>()) * 1000);
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ => Post(current, () =>
            {
                IsPlaying = false;
                Completion?.Invoke(this, EventArgs.Empty);
            }));
        }

        public void Reset()
        {
            generation++;
            IsPlaying = false;
            Source = null;
            sound = null;
        }

        public void Release()
        {
            Reset();
            lock (Players)
                Players.Remove(this);
        }

        private void Post(int current, Action action) => Looper.MainLooper.Post(() =>
        {
            if (current == generation)
                action();
        });

        private static int Bitrate(byte[] mp3)
        {
            int i = mp3.Length > 10 && mp3[0] == 'I' && mp3[1] == 'D' && mp3[2] == '3'
                ? 10 + (mp3[6] << 21 | mp3[7] << 14 | mp3[8] << 7 | mp3[9])
                : 0;
            for (; i + 2 < mp3.Length; i++)
                if (mp3[i] == 0xFF && (mp3[i + 1] & 0xFE) == 0xFA && mp3[i + 2] >> 4 is > 0 and < 15)
                    return kbps[mp3[i + 2] >> 4];
            return 128;
        }
    }
}
