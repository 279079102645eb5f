/*
 * Renders a WPF user control to a PNG file, then opens the file through the shell. Files go to a
 * Screenshots folder under the current working directory, which is created when missing. When no
 * name is passed, a save dialog asks for one, and cancelling it writes nothing. The bitmap takes
 * the control's laid-out size unless a dimension is overridden.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

namespace ZenmeTix.Wpf
{
    public static class UiHelpers
    {
        public static void SaveUIElementAsPng(this UserControl userControl, string fileName = null, int? overrideHeight = null, int? overrideWidth = null)
        {
            var directory = Directory.GetCurrentDirectory();
            if(!Directory.Exists(Path.Combine(directory, "Screenshots")))
            {
                Directory.CreateDirectory(Path.Combine(directory, "Screenshots"));
            }

            directory = Path.Combine(directory, "Screenshots");

            if(fileName == null)
            {
                var dialog = new SaveFileDialog
                {
                    InitialDirectory = directory,
                    FileName = "Screenshot",
                    DefaultExt = ".png",
                    Filter = "PNG files (.png)|*.png"
                };

                if(dialog.ShowDialog() == true)
                {
                    fileName = dialog.FileName;
                }
                else
                {
                    return;
                }
            }

            // The check ignores case, so "Shot.PNG" stays as it is while "Shot" becomes
            // "Shot.png".
            if(!fileName.ToLower().EndsWith(".png"))
            {
                fileName += ".png";
            }

            var width = (int)userControl.ActualWidth;
            var height = (int)userControl.ActualHeight;

            if(overrideHeight.HasValue)
            {
                height = overrideHeight.Value;
            }

            if(overrideWidth.HasValue)
            {
                width = overrideWidth.Value;
            }

            // At 96 DPI one pixel equals one device-independent unit, so the bitmap matches the
            // control's size on screen; an ActualWidth of 120.7 truncates to 120 pixels.
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(userControl);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            // A name from the dialog is already a full path, and Path.Combine returns a rooted
            // second argument unchanged, so only bare names end up in the Screenshots folder.
            var filePath = Path.Combine(directory, fileName);
            using(Stream stream = File.Create(filePath))
            {
                encoder.Save(stream);
            }

            try
            {
                // Any failure to open the viewer is swallowed, because the file has already been
                // written.
                Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
