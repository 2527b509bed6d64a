using System.Collections.Generic;
using System.Drawing;

namespace QuavaVex.Properties
{
    /// <summary>
    /// The program's images, as blank (transparent) placeholders made in code. Each property returns
    /// the same Bitmap every time: the job list tells a status by comparing its image by reference.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        private static Bitmap Get(string name, int width = 16, int height = 16)
        {
            lock (images)
            {
                if (!images.TryGetValue(name, out Bitmap image))
                {
                    image = new Bitmap(width, height);
                    images[name] = image;
                }
                return image;
            }
        }

        // Job status icons of the job list.
        public static Bitmap notstart => Get(nameof(notstart));
        public static Bitmap start => Get(nameof(start));
        public static Bitmap finish => Get(nameof(finish));
        public static Bitmap partial => Get(nameof(partial));
        public static Bitmap pause => Get(nameof(pause));

        // Connection state icons of the job wizard.
        public static Bitmap mapped => Get(nameof(mapped));
        public static Bitmap validate => Get(nameof(validate));
        public static Bitmap not_validate => Get(nameof(not_validate));

        // Grid buttons and toolbar pictures.
        public static Bitmap Add => Get(nameof(Add));
        public static Bitmap Delete_125 => Get(nameof(Delete_125));
        public static Bitmap Pencil_img_2 => Get(nameof(Pencil_img_2));
        public static Bitmap search => Get(nameof(search));
        public static Bitmap save_n => Get(nameof(save_n), 20, 20);
        public static Bitmap loading => Get(nameof(loading), 32, 32);
        public static Bitmap cylarellogo => Get(nameof(cylarellogo), 96, 30);
    }
}
