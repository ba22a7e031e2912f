/*
 * Embeds a WinForms PictureBox as a child of the window that has keyboard focus when Init runs,
 * and keeps it sized to that window's client area. A NativeWindow subclass attaches to the same
 * host handle, so WM_SIZE re-runs the resize and WM_DESTROY disposes the shown image. All state is
 * static, so every instance shares one box and one host, and Init must run before any other
 * member. LoadImage swaps the image, SizeMode picks the display mode, and mode 4 with
 * SetAspectRatio keeps the box proportional.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;


namespace NavAdvancedImage
{
    [ProgId("NaviElements")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("48D0DA42-7E07-4605-BA58-1ABC70257F94")]
    public class AdvancedImage
    {
        /// <summary>
        /// Sequential layout matches the Win32 RECT that GetClientRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("User32.DLL")]
        private static extern uint FindWindow(IntPtr a, IntPtr b);

        [DllImport("User32.DLL")]
        private static extern uint GetFocus();

        [DllImport("User32.DLL")]
        private static extern uint SetParent(uint Child, uint Parent);

        [DllImport("User32.DLL")]
        private static extern uint SetWindowLong(uint Handle, int Msg, IntPtr Func);

        [DllImport("User32.DLL")]
        private static extern bool GetClientRect(uint Handle, ref RECT rc);

        private const int WM_VSCROLL = 0x115;
        private const int GWL_WNDPROC = -4;
        private const int WM_SIZE = 0x0005;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        private const int WM_ACTIVATE = 6;
        private const int WM_SETFOCUS = 7;
        private const int WM_NOTIFY = 0x4E;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_DESTROY = 2;

        protected static PictureBox pictureBox;
        protected static uint uNavisionHandle;
        private static HostWindow hostWindow;
        protected static int SizeModeVal;
        private static float AspectRatio;

        private class HostWindow : NativeWindow
        {
            /// <summary>
            /// Subclasses the handle stored by Init, so uNavisionHandle must be set before
            /// construction.
            /// </summary>
            public HostWindow(Control control)
            {
                AssignHandle(new IntPtr(uNavisionHandle));
            }
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_SIZE)
                    ResizeEmbeddedControl();
                if (m.Msg == WM_DESTROY)
                    if (pictureBox.Image != null)
                        pictureBox.Image.Dispose();
                // The host still needs its default processing after the resize or image disposal.
                base.WndProc(ref m);
            }
        }

        // Initialize the image
        public void Init()
        {
            // The host is whatever window has focus at this moment, so Init must be called while
            // the host form is focused.
            uNavisionHandle = GetFocus();
            // Mode 3 is StretchImage, matching the box's initial SizeMode below.
            SizeModeVal = 3;
            AspectRatio = 1;
            pictureBox = new PictureBox();
            pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            // embed in the Navision form
            SetParent((uint)(int)pictureBox.Handle, uNavisionHandle);
            // Sizes the box once now, since WM_SIZE is only seen after the host window is
            // attached.
            ResizeEmbeddedControl();
            hostWindow = new HostWindow(pictureBox);
            pictureBox.Show();
        }

        // Load an image
        public void LoadImage(string filename)
        {
            // The previous image is disposed and cleared before loading the next one so its file
            // lock is released and a failed load leaves no disposed image in the box.
            if (pictureBox.Image != null)
            {
                pictureBox.Image.Dispose();
                pictureBox.Image = null;
            }
            pictureBox.Image = Image.FromFile(filename);

        }

        public void Update()
        {
            ResizeEmbeddedControl();
        }

        public int SizeMode
        {
            set
            {
                switch (value)
                {
                    case 0:
                        SizeModeVal = 0;
                        pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
                        break;
                    case 1:
                        SizeModeVal = 1;
                        pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
                        break;
                    case 2:
                        SizeModeVal = 2;
                        pictureBox.SizeMode = PictureBoxSizeMode.Normal;
                        break;
                    case 3:
                        SizeModeVal = 3;
                        pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                        break;
                    // Mode 4 stretches like mode 3, but ResizeEmbeddedControl also keeps the box
                    // at AspectRatio. Any value outside 0 to 4 changes nothing.
                    case 4:
                        SizeModeVal = 4;
                        pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                        break;
                }

            }
        }

        /// <summary>
        /// Requires a loaded image, because Image is null until LoadImage succeeds.
        /// </summary>
        public int GetImageWidth()
        {
            return pictureBox.Image.Width;
        }

        public int GetImageHeight()
        {
            return pictureBox.Image.Height;
        }

        /// <summary>
        /// The ratio is width divided by height, and ResizeEmbeddedControl reads it only in mode 4.
        /// </summary>
        public void SetAspectRatio(float ratio)
        {
            AspectRatio = ratio;
        }

        // Resize function for the embedded control. The position depends on the Navision container size.
        protected static void ResizeEmbeddedControl()
        {
            RECT dockRect = new RECT();
            // Navision container size:
            GetClientRect(uNavisionHandle, ref dockRect);

            if (SizeModeVal != 4)
            {
                pictureBox.Left = dockRect.left;
                pictureBox.Top = dockRect.top;
                pictureBox.Width = dockRect.right;
                pictureBox.Height = dockRect.bottom;
            }
            else
            {
                // Fits by width first, then by height if the result is too tall. For a 400x300
                // client and a ratio of 2, the height is 200, giving 400x200. With a ratio of 1
                // the height would be 400, so it becomes 300x300. Left and Top are not reset in
                // this mode.
                pictureBox.Width = dockRect.right;
                int newHeight = (int)(pictureBox.Width / AspectRatio);
                if (newHeight < dockRect.bottom)
                    pictureBox.Height = newHeight;
                else
                {
                    pictureBox.Height = dockRect.bottom;
                    pictureBox.Width = (int)(AspectRatio * pictureBox.Height);
                }
            }
     
        }


    }
}
