/*
 * Serves the embedded PNG images through one property per image, each looking up the manifest
 * resource by its name.
 */
using System.Drawing;

namespace chopstickTraining.Properties
{
    // 手で書いた Resources：埋め込んだ src/Resources/*.png（絵がないため単色のプレースホルダー）を読み込む
    internal static class Resources
    {
        private static Bitmap load(string name)
        {
            // Every property read decodes a new Bitmap, so each caller gets its own; a name with
            // no embedded resource yields a null stream and the constructor throws.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("chopstickTraining.Resources." + name + ".png"));
        }

        internal static Bitmap hand_down { get { return load("hand_down"); } }
        internal static Bitmap table2 { get { return load("table2"); } }
        internal static Bitmap hot_plate { get { return load("hot_plate"); } }
        internal static Bitmap plate { get { return load("plate"); } }
        internal static Bitmap meat { get { return load("meat"); } }
        internal static Bitmap meat_cooked { get { return load("meat_cooked"); } }
        internal static Bitmap correct { get { return load("correct"); } }
        internal static Bitmap miss { get { return load("miss"); } }
    }
}
