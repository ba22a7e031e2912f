using System;
using System.Globalization;
using System.Windows.Forms;
using NavAdvancedImage;

namespace NavAdvancedImageExample
{
    /// <summary>
    /// Stands in for the host client: a form that has the focus when AdvancedImage.Init runs, then
    /// the calls the host makes. Usage: Example.exe image-file [size mode 0-4] [aspect ratio]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Form host = new Form();
            host.Text = "AdvancedImage example";
            host.Shown += delegate
            {
                // Init embeds the box in whichever window has the focus.
                host.Focus();
                AdvancedImage image = new AdvancedImage();
                Call(image.Init);
                Call(() => image.LoadImage(args[0]));
                if (args.Length > 1)
                    Call(() => image.SizeMode = int.Parse(args[1]));
                if (args.Length > 2)
                    Call(() => image.SetAspectRatio(float.Parse(args[2], CultureInfo.InvariantCulture)));
                Call(image.Update);
                Call(() => Console.WriteLine("Image width: {0}, height: {1}", image.GetImageWidth(), image.GetImageHeight()));
            };
            Application.Run(host);
        }

        // The host shows an error and goes on.
        private static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
