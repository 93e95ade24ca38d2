/*
 * Base class for views: gives each one a mainWindow property that returns MainWindow.Instance,
 * plus a static helper that loads an image file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rhino.NortaRex.Views
{
    public class View : UserControl
    {
        #region 构造函数

        public View()
        {
        }

        #endregion

        #region 属性

        public MainWindow mainWindow
        {
            get { return MainWindow.Instance; }
            private set { }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Returns null when the file at source.LocalPath is missing or empty. Otherwise it reads
        /// all of the file's bytes and decodes the BitmapImage from a MemoryStream over them.
        /// </summary>
        public static ImageSource BitmapFromUri(Uri source)
        {
            if (!File.Exists(source.LocalPath)) return null;
            var imagebytes = File.ReadAllBytes(source.LocalPath);
            if (imagebytes == null || !imagebytes.Any()) return null;
            var bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = new MemoryStream(imagebytes);
            bitmapimage.EndInit();

            return bitmapimage;
        }

        #endregion
    }
}
