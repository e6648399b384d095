// Stand-in for the Windows process and window calls that find and focus a running instance.
// Under Mono on X the running instance owns an X selection named after the program, held by a
// 1x1 window on a connection kept open for the life of the process; the X server frees it when
// that process ends.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ScreenCapture
{
    public static class SingleInstance
    {
        private delegate int XErrorHandler(IntPtr display, IntPtr errorEvent);

        private static IntPtr s_Display;    //!< kept open: it holds the selection
        private static XErrorHandler s_IgnoreErrors = delegate { return 0; };

        public static bool ThisProcessIsAlreadyRunning()
        {
            s_Display = XOpenDisplay(null);
            IntPtr selection = XInternAtom(s_Display, Application.ProductName, false);
            if (XGetSelectionOwner(s_Display, selection) != IntPtr.Zero)
            {
                return true;
            }
            IntPtr window = XCreateSimpleWindow(s_Display, XDefaultRootWindow(s_Display), 0, 0, 1, 1, 0, UIntPtr.Zero, UIntPtr.Zero);
            XSetSelectionOwner(s_Display, selection, window, IntPtr.Zero);
            XFlush(s_Display);
            return false;
        }

        //!< Raise and focus the top-level window named windowCaption
        public static void SetFocusToPreviousInstance(string windowCaption)
        {
            //!< a window that can not take the focus makes an X error, which must not end the process
            XSetErrorHandler(s_IgnoreErrors);
            IntPtr root, parent, children;
            uint count;
            XQueryTree(s_Display, XDefaultRootWindow(s_Display), out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                IntPtr name;
                if ((XFetchName(s_Display, window, out name) != 0) && (name != IntPtr.Zero))
                {
                    bool found = (Marshal.PtrToStringAnsi(name) == windowCaption);
                    XFree(name);
                    if (found)
                    {
                        XRaiseWindow(s_Display, window);
                        XSetInputFocus(s_Display, window, 2, IntPtr.Zero); //!< RevertToParent, CurrentTime
                    }
                }
            }
            XFree(children);
            XSync(s_Display, false);
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string displayName);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display, string atomName, bool onlyIfExists);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetSelectionOwner(IntPtr display, IntPtr selection);

        [DllImport("libX11.so.6")]
        private static extern int XSetSelectionOwner(IntPtr display, IntPtr selection, IntPtr owner, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint borderWidth, UIntPtr border, UIntPtr background);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr rootReturn, out IntPtr parentReturn, out IntPtr childrenReturn, out uint countReturn);

        [DllImport("libX11.so.6")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr nameReturn);

        [DllImport("libX11.so.6")]
        private static extern int XRaiseWindow(IntPtr display, IntPtr window);

        [DllImport("libX11.so.6")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XSetErrorHandler(XErrorHandler handler);

        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XSync(IntPtr display, bool discard);
    }
}
