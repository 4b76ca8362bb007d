// Stand-in for Square's Picasso (Com.Squareup.Picasso): loads a drawable resource into an ImageView, on the
// UI thread, as the real library does once the image is decoded.
using System;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Com.Squareup.Picasso
{
    public enum MemoryPolicy
    {
        NoCache = 1,
        NoStore = 2
    }

    public sealed class Picasso : Java.Lang.Object
    {
        private static readonly Picasso instance = new Picasso();

        public static Picasso With(Context context) => instance;

        public RequestCreator Load(int resourceId)
        {
            if (resourceId == 0)
                throw new ArgumentException("Resource ID must not be zero.");
            return new RequestCreator(resourceId);
        }
    }

    public sealed class RequestCreator : Java.Lang.Object
    {
        private readonly int resourceId;

        internal RequestCreator(int resourceId)
        {
            this.resourceId = resourceId;
        }

        public RequestCreator MemoryPolicy(MemoryPolicy policy, params MemoryPolicy[] additional) => this;

        public void Into(ImageView target) => new Handler(Looper.MainLooper).Post(() => target.SetImageResource(resourceId));
    }
}
