// Stand-in for the Windows global (low-level) keyboard hook, which does not exist under Mono on X.
// It polls the X server's keyboard state (libX11's XQueryKeymap) on the UI thread and raises
// KeyDown/KeyUp for every key whose state changed, wherever the focus is. Keyboard only: the
// program subscribes to no mouse event.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ScreenCapture
{
    public class UserActivityHook
    {
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        private IntPtr m_Display;                   //!< own connection to the X server
        private byte[] m_Keymap = new byte[32];     //!< key states seen at the last tick, a bit per keycode
        private Timer m_Timer = new Timer();

        public UserActivityHook(bool installMouseHook, bool installKeyboardHook)
        {
            if (installKeyboardHook)
            {
                m_Display = XOpenDisplay(null);
                m_Timer.Interval = 10;
                m_Timer.Tick += new EventHandler(Poll);
                m_Timer.Start();
            }
        }

        //!< Raise an event for each key pressed or released since the last tick, in keycode order
        private void Poll(object sender, EventArgs e)
        {
            byte[] keymap = new byte[32];
            XQueryKeymap(m_Display, keymap);
            byte[] previous = m_Keymap;
            m_Keymap = keymap;
            for (int code = 0; code < 256; code++)
            {
                int bit = 1 << (code & 7);
                bool down = (keymap[code >> 3] & bit) != 0;
                if (down == ((previous[code >> 3] & bit) != 0))
                {
                    continue;
                }
                KeyEventArgs args = new KeyEventArgs(ToKey(XKeycodeToKeysym(m_Display, (byte)code, 0).ToInt64()));
                KeyEventHandler handler = down ? KeyDown : KeyUp;
                if (handler != null)
                {
                    handler(this, args);
                }
            }
        }

        //!< X keysym to the key the program knows; Keys.None for any other
        private static Keys ToKey(long keysym)
        {
            if (keysym >= 'a' && keysym <= 'z')
            {
                return Keys.A + (int)(keysym - 'a');
            }
            switch (keysym)
            {
                case 0xffe3: return Keys.LControlKey;  //!< Control_L
                case 0xffe4: return Keys.RControlKey;  //!< Control_R
                case 0xffe1: return Keys.LShiftKey;    //!< Shift_L
                case 0xffe2: return Keys.RShiftKey;    //!< Shift_R
                default: return Keys.None;
            }
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string displayName);

        [DllImport("libX11.so.6")]
        private static extern int XQueryKeymap(IntPtr display, byte[] keysReturn);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XKeycodeToKeysym(IntPtr display, byte keycode, int index);
    }
}
