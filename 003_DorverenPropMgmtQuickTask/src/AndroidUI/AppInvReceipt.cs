/*
 * A separate set of static file, directory and bitmap slots, independent of the ones in App.
 */
using Android.Graphics;
using Java.IO;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public static class AppInvReceipt
    {
        public static File _file;
        public static File _dir;
        public static Bitmap bitmap;
    }
}
