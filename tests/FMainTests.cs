using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreenCapture.Tests
{
    /// <summary>
    /// Drives the real FMain, shown as Application.Run shows it, with the X mouse and keyboard
    /// (xdotool) of the display the tests run on.
    /// </summary>
    public class FMainTests : IDisposable
    {
        private FMain m_Form = new FMain();
        private Rectangle m_Screen = Screen.PrimaryScreen.Bounds;
        private String m_MessageBox = null;     //!< a message box that FMain showed
        private System.Windows.Forms.Timer m_MessageBoxCloser = new System.Windows.Forms.Timer();

        public FMainTests()
        {
            //!< FMain's catches show a message box: close it, and fail the test instead of blocking
            m_MessageBoxCloser.Interval = 100;
            m_MessageBoxCloser.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f != m_Form)
                    {
                        m_MessageBox = f.ToString();
                        //!< hidden, the form paints no more, and so shows no further message box
                        f.BeginInvoke(new MethodInvoker(delegate { m_Form.Hide(); f.Close(); }));
                    }
                }
            };
            m_MessageBoxCloser.Start();
            m_Form.Show();
            Pump(300);
        }

        public void Dispose()
        {
            m_Form.Dispose();
            m_MessageBoxCloser.Stop();
            Assert.Null(m_MessageBox);
        }

        [Fact]
        public void SecondStartExitsWhileTheFirstRuns()
        {
            String exe = "\"" + Path.Combine(Path.GetDirectoryName(typeof(FMain).Assembly.Location), "ScreenCapture.exe") + "\"";
            Process first = Process.Start("mono", exe);
            try
            {
                Thread.Sleep(3000);
                Process second = Process.Start("mono", exe);
                Assert.True(second.WaitForExit(10000));
                Assert.Equal(0, second.ExitCode);
                Assert.False(first.HasExited);
            }
            finally
            {
                if (!first.HasExited)
                {
                    first.Kill();
                }
            }
        }

        [Fact]
        public void CtrlShiftCShowsTheOverlayOverTheMonitorUnderTheMouse()
        {
            Assert.False(m_Form.TopMost);
            ShowOverlay();
            Assert.True(m_Form.Visible && m_Form.TopMost);
            Assert.Equal(m_Screen, m_Form.Bounds);

            //!< pressed again while shown, the fade does not run again
            m_Form.Opacity = 0.3;
            ShowOverlay();
            Assert.Equal(0.3, m_Form.Opacity, 2);

            //!< Shift may be pressed before Ctrl
            m_Form.TopMost = false;
            User("keydown shift", "keydown ctrl", "keydown c", "keyup c", "keyup ctrl", "keyup shift");
            Assert.True(m_Form.TopMost);
        }

        [Fact]
        public void CtrlHTogglesTheHelpPanel()
        {
            ShowOverlay();
            User("keydown ctrl", "keydown h", "keyup h", "keyup ctrl");
            Assert.Equal(Color.Red.ToArgb(), Painted().GetPixel(5, m_Screen.Height - 5).ToArgb());
            User("keydown ctrl", "keydown h", "keyup h", "keyup ctrl");
            Assert.NotEqual(Color.Red.ToArgb(), Painted().GetPixel(5, m_Screen.Height - 5).ToArgb());
        }

        [Fact]
        public void LeftDragSelectsARegionInAnyDirection()
        {
            ShowOverlay();
            Drag(100, 50, 40, 80);
            Assert.Equal(new Rectangle(40, 50, 60, 30), Selection());
            Assert.Equal("[60x30] Help (Ctrl+h)", Field("m_strSize"));
            Assert.Equal(Color.Yellow.ToArgb(), Painted().GetPixel(70, 50).ToArgb());
        }

        [Fact]
        public void PressInsideTheSelectionAndDragMovesIt()
        {
            ShowOverlay();
            Drag(100, 100, 200, 160);
            Drag(150, 130, 250, 230);
            Assert.Equal(new Rectangle(200, 200, 100, 60), Selection());
        }

        [Fact]
        public void ClickOutsideTheSelectionDeselectsIt()
        {
            Clipboard.Clear();
            ShowOverlay();
            Drag(100, 100, 200, 160);
            User("mousemove 400 400", "click 1", "mousemove 150 130", "click --repeat 2 --delay 80 1");
            Assert.True(m_Form.Visible);
            Assert.False(Clipboard.ContainsImage());
        }

        [Fact]
        public void DoubleClickInsideCopiesTheRegionAndHidesTheOverlay()
        {
            ShowOverlay();
            Drag(100, 100, 180, 160);
            User("mousemove 140 130", "click --repeat 2 --delay 80 1");
            Assert.False(m_Form.Visible);
            Assert.Equal(new Size(80, 60), ClipboardImage().Size);
        }

        [Fact]
        public void EscHidesTheOverlayAndClearsTheSelection()
        {
            ShowOverlay();
            Drag(100, 100, 180, 160);
            //!< the form's own KeyPress: Mono now and then drops the character of an X key press
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_Form, new object[] { new KeyPressEventArgs((char)27) });
            Assert.False(m_Form.Visible);
            Assert.True(Selection().IsEmpty);
            Assert.Equal("[0x0] Help (Ctrl+h)", Field("m_strSize"));
        }

        [Fact]
        public void TheBoxStaysOnePixelInsideTheMonitor()
        {
            ShowOverlay();
            //!< drawing: a box as wide as the screen ends at X = 1, since the left clamp runs last
            Drag(0, 0, m_Screen.Width - 1, 60);
            Assert.Equal(new Rectangle(1, 1, m_Screen.Width - 1, 60), Selection());

            //!< moving: right and bottom stop 1 px inside
            Drag(100, 100, 200, 150);
            Drag(150, 120, m_Screen.Width - 1, m_Screen.Height - 1);
            Assert.Equal(new Rectangle(m_Screen.Width - 101, m_Screen.Height - 51, 100, 50), Selection());
        }

        [Fact]
        public void BorderPixelsOfTheSelectionAreOutsideIt()
        {
            ShowOverlay();
            Drag(100, 100, 180, 160);
            //!< a press on the left border draws a new box instead of moving the selection
            Drag(100, 120, 130, 140);
            Assert.Equal(new Rectangle(100, 120, 30, 20), Selection());
            //!< and so does a press on the right border
            Drag(130, 130, 160, 150);
            Assert.Equal(new Rectangle(130, 130, 30, 20), Selection());
        }

        //!< Ctrl+Shift+C with the mouse in the middle of the screen
        private void ShowOverlay()
        {
            User("mousemove " + m_Screen.Width / 2 + " " + m_Screen.Height / 2,
                "keydown ctrl", "keydown shift", "keydown c", "keyup c", "keyup shift", "keyup ctrl");
        }

        private void Drag(int fromX, int fromY, int toX, int toY)
        {
            User("mousemove " + fromX + " " + fromY, "mousedown 1", "mousemove " + toX + " " + toY, "mouseup 1");
        }

        //!< Run each xdotool command in turn, handling the program's events after each
        private static void User(params String[] commands)
        {
            foreach (String command in commands)
            {
                Run("xdotool", command);
                Pump(150);
            }
        }

        //!< Mono serves the clipboard image to X as a serialized Bitmap, and can not read it back
        private static Bitmap ClipboardImage()
        {
            MemoryStream data = new MemoryStream(Run("xclip", "-selection clipboard -o -t BITMAP"));
            return (Bitmap)new BinaryFormatter().Deserialize(data);
        }

        //!< Run a program while handling the events of this one (it may own the clipboard)
        private static byte[] Run(String program, String arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            MemoryStream output = new MemoryStream();
            System.Threading.Tasks.Task copy = process.StandardOutput.BaseStream.CopyToAsync(output);
            while (!process.HasExited)
            {
                Pump(5);
            }
            copy.Wait();
            return output.ToArray();
        }

        private static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
        }

        //!< What Paint draws now
        private Bitmap Painted()
        {
            Bitmap bitmap = new Bitmap(m_Form.Width, m_Form.Height);
            m_Form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            return bitmap;
        }

        private Rectangle Selection()
        {
            return (Rectangle)Field("m_RectangleBox");
        }

        private object Field(String name)
        {
            return typeof(FMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Form);
        }
    }
}
