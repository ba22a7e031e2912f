/*
 * Checks AdvancedImage by deriving from it, so each test reaches its protected box, mode value and
 * methods directly. xUnit builds a new instance for each test, so the constructor gives every test
 * its own shown, focused 300 by 200 form before Init runs, and Dispose closes that form
 * afterwards. Two tests use reflection to deliver WM_SIZE and WM_DESTROY: one through Mono's
 * internal message sending, the other through the class's private static hostWindow subclass.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace NavAdvancedImage.Tests
{
    /// <summary>
    /// Each test plays the host: a shown form with the focus, then Init and the host's calls.
    /// </summary>
    public class AdvancedImageTests : AdvancedImage, IDisposable
    {
        /// <summary>
        /// Windows message numbers for a window resize and for a window being destroyed.
        /// </summary>
        private const int WM_SIZE = 0x0005;
        private const int WM_DESTROY = 2;

        private readonly Form host = new Form();

        public AdvancedImageTests()
        {
            // Manual start position keeps the location set below. The form must hold the focus
            // when Init runs, since the first test expects the box inside that window.
            host.StartPosition = FormStartPosition.Manual;
            host.Location = new Point(40, 30);
            host.ClientSize = new Size(300, 200);
            host.Show();
            host.Focus();
            Init();
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Writes a blank bitmap of the given size to a new temporary file and returns its path, so
        /// LoadImage reads a real file whose size is known.
        /// </summary>
        private static string SaveBitmap(int width, int height)
        {
            string file = Path.GetTempFileName();
            using (Bitmap bitmap = new Bitmap(width, height))
                bitmap.Save(file);
            return file;
        }

        [Fact]
        public void InitEmbedsTheBoxInTheFocusedWindow()
        {
            Assert.Equal(host.PointToScreen(Point.Empty), pictureBox.PointToScreen(Point.Empty));
            Assert.Equal(host.ClientRectangle, pictureBox.Bounds);
            Assert.Equal(PictureBoxSizeMode.StretchImage, pictureBox.SizeMode);
        }

        [Fact]
        public void LoadImageShowsTheFileAndDisposesThePreviousImage()
        {
            LoadImage(SaveBitmap(30, 20));
            Image first = pictureBox.Image;
            LoadImage(SaveBitmap(10, 40));
            Assert.Equal(new Size(10, 40), pictureBox.Image.Size);
            // Reading Width from a disposed Image throws ArgumentException, which is how the test
            // sees that the first image was disposed.
            Assert.Throws<ArgumentException>(() => first.Width);

            // A missing file throws FileNotFoundException and leaves the box with no image rather
            // than the previous one.
            Assert.Throws<FileNotFoundException>(() => LoadImage("missing.png"));
            Assert.Null(pictureBox.Image);
        }

        [Fact]
        public void SizeModeMapsZeroToFourAndKeepsTheModeOutsideThem()
        {
            // Expected box modes for 0 to 4 by index; 3 and 4 both stretch, and 4 differs only in
            // how Update sizes the box.
            PictureBoxSizeMode[] expected = { PictureBoxSizeMode.AutoSize, PictureBoxSizeMode.CenterImage,
                PictureBoxSizeMode.Normal, PictureBoxSizeMode.StretchImage, PictureBoxSizeMode.StretchImage };
            for (int mode = 0; mode < expected.Length; mode++)
            {
                SizeMode = mode;
                Assert.Equal(expected[mode], pictureBox.SizeMode);
                Assert.Equal(mode, SizeModeVal);
            }

            // Setting 1 and then 5 shows that an out-of-range value leaves both the box mode and
            // SizeModeVal at the last valid value.
            SizeMode = 1;
            SizeMode = 5;
            Assert.Equal(PictureBoxSizeMode.CenterImage, pictureBox.SizeMode);
            Assert.Equal(1, SizeModeVal);
        }

        [Fact]
        public void UpdateFitsModeFourToTheAspectRatioAndFillsTheWindowOtherwise()
        {
            Size client = host.ClientSize;
            SizeMode = 4;
            SetAspectRatio(2);
            Update();
            // With mode 4 and ratio 2 on the 300 by 200 client, the box is 300 wide and 300 / 2 =
            // 150 high.
            Assert.Equal(new Size(client.Width, client.Width / 2), pictureBox.Size);

            SetAspectRatio(0.5f);
            Update();
            // Ratio 0.5 makes the height the limit instead: 200 high and 200 / 2 = 100 wide.
            Assert.Equal(new Size(client.Height / 2, client.Height), pictureBox.Size);

            SizeMode = 2;
            Update();
            Assert.Equal(host.ClientRectangle, pictureBox.Bounds);
        }

        [Fact]
        public void GetImageWidthAndHeightGiveTheLoadedImageSize()
        {
            LoadImage(SaveBitmap(30, 20));
            Assert.Equal(30, GetImageWidth());
            Assert.Equal(20, GetImageHeight());
        }

        [Fact]
        public void HostResizeLaysTheBoxOutAgain()
        {
            host.ClientSize = new Size(250, 120);
            // Mono never sends WM_SIZE: deliver it to the host's handle as Windows would.
            Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            // SendMessage takes Mono's Msg enum rather than an int, so WM_SIZE is converted to
            // that enum before the call.
            xplatUI.GetMethod("SendMessage", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { host.Handle, Enum.ToObject(msg, WM_SIZE), IntPtr.Zero, IntPtr.Zero });
            Assert.Equal(host.ClientRectangle, pictureBox.Bounds);
        }

        [Fact]
        public void HostDestroyDisposesTheImage()
        {
            LoadImage(SaveBitmap(30, 20));
            Image image = pictureBox.Image;
            // Mono gives WM_DESTROY to the form alone, so the subclass gets it here directly.
            object subclass = typeof(AdvancedImage).GetField("hostWindow", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            subclass.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(subclass, new object[] { Message.Create(host.Handle, WM_DESTROY, IntPtr.Zero, IntPtr.Zero) });
            Assert.Throws<ArgumentException>(() => image.Width);
        }
    }
}
