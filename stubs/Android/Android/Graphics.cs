// Stand-in for Android.Graphics, Android.Graphics.Drawables, Android.Views and Android.Widget (Mono.Android, not
// served here): nothing is drawn; images, colours and filters keep what they are given.
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        /// <summary>The colour as 0xAARRGGBB.</summary>
        public static explicit operator int(Color color) => (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
    }

    public class Bitmap
    {
        internal Bitmap(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Nothing is decoded in this stub: the resources are ignored and the bitmap keeps only the
        /// id, whereas Android decodes the image and gives null when it cannot.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(id);
    }

    public class ColorFilter
    {
    }

    public class LightingColorFilter : ColorFilter
    {
        public LightingColorFilter(int mul, int add)
        {
            Mul = mul;
            Add = add;
        }

        public int Mul { get; }
        public int Add { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(string name)
        {
            Name = name;
        }

        /// <summary>The resource name it was made from.</summary>
        public string Name { get; }

        public int Alpha { get; set; } = 255;

        public ColorFilter ColorFilter { get; private set; }

        // Each drawable here is its own, so it is mutable already.
        public Drawable Mutate() => this;

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
    }
}

namespace Android.Views
{
    public class View : System.IDisposable
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Disposing frees nothing in this stub, while on Xamarin.Android disposing a view releases
        /// its Java peer.
        /// </summary>
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Android.Widget
{
    public class ImageView : Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }
}
