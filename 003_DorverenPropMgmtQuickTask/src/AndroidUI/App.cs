/*
 * Process-wide static slots holding one Java file, one directory and one bitmap.
 */
using Android.Graphics;
using Java.IO;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public static class App
    {
        public static File _file;
        public static File _dir;
        public static Bitmap bitmap;
    }
}
