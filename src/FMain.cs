/*
 * Shows a borderless overlay over the screen under the cursor, lets the user drag out or move a
 * rectangle on it, and copies that region of the screen to the clipboard. Key events from m_Hook
 * track Ctrl and Shift: Ctrl+Shift+C sizes the form to that screen and fades it in, and Ctrl+H
 * toggles the help panel. Mouse down, move and up switch programState between Drawing, Moving and
 * Idle and update the two boxes, which Paint then draws. A double-click inside the box captures it
 * and hides the form, and Escape hides it with a fade. Boxes are in form coordinates and are
 * offset by m_ScreenWindow wherever they meet screen coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenCapture
{
    public partial class FMain : Form
    {
        //!< const variables
        private const byte c_HotSpotBorderThickness = 1;
        private const byte c_MarkerBorderThickness = 2;

        /// <summary>
        /// Current mouse mode; Paint and MouseMove act only on the branch matching it.
        /// </summary>
        private ProgramState programState;
        /// <summary>
        /// Point of the mouse press in form coordinates; while Moving it is reset to the last mouse
        /// position after each move, so each move adds only the new offset.
        /// </summary>
        private Point m_StartPoint;
        /// <summary>
        /// Box being dragged out; MouseMove keeps its width and height non-negative whichever way
        /// the drag goes.
        /// </summary>
        private Rectangle m_TmpRectangleBox = new Rectangle();
        /// <summary>
        /// Selected box, used for hit tests, moving and capture; Paint copies the temporary box
        /// into it once the state is Idle.
        /// </summary>
        private Rectangle m_RectangleBox = new Rectangle();
        /// <summary>
        /// Bounds of the covered screen in virtual-screen coordinates, set by GetScreen; its X and
        /// Y convert form coordinates to screen coordinates.
        /// </summary>
        private Rectangle m_ScreenWindow = new Rectangle();
        /// <summary>
        /// Modifier flags kept from hook events, so Ctrl+Shift+C is seen while this form is hidden.
        /// </summary>
        private bool m_bControlKeyDown = false;
        private bool m_bShiftKeyDown = false;
        private UserActivityHook m_Hook;
        /// <summary>
        /// Cursor picked by the handlers and applied to the form in MouseMove and Paint.
        /// </summary>
        private Cursor m_Cursor;
        /// <summary>
        /// Null until FMain_Load runs; every later visibility, opacity and redraw change goes
        /// through it.
        /// </summary>
        private Form m_Handle;
        private bool m_bHelpEnabled = false;
        /// <summary>
        /// Yellow solid pen for a finished or moving box, red dashed pen for a box still being
        /// dragged.
        /// </summary>
        private Pen m_PenHotSpot = new Pen(Color.Yellow, c_HotSpotBorderThickness);
        private Pen m_PenMarker = new Pen(Color.Red, c_MarkerBorderThickness);
        private Pen m_PenMarkerAbout = new Pen(Color.Bisque, c_MarkerBorderThickness);
        private String m_strSize = null;
        private String m_strAbout = String.Empty;
        private String m_strInfoText = null;

        Font m_FontSize = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
        Font m_FontSizeAbout = new Font("Arial", 8, FontStyle.Regular);

        //!< transparency
        private double m_Dimmer = 0.65;
        /// <summary>
        /// Opacity step of the fade loops; at 0.65 and 0.025 a fade takes about 26 steps.
        /// </summary>
        private double m_DimmerSpeed = 0.025;
        
        public FMain()
        {
            // Sets the form up borderless, black, with opacity 0, and wires the mouse, paint and
            // key handlers.
            InitializeComponent();

            //!< Manual double buffering
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);

            // Dashed outline marks a box that is still being dragged.
            m_PenMarker.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            m_Cursor = Cursors.Arrow;
            // Text drawn in the help panel when Ctrl+H turns it on.
            m_strAbout = "About: Slice Screen Tool v1.0\r\n\r\nAuthor: Jane Doe\r\nEmail: jane.doe@mail.example\r\nDescription: Slice Screen Tool is running in the backgournd and activates if the user is pressing the key combinations CTRL + SHIFT + C.\r\nWhen your screen is blending to darker color, you can use the following Hotkeys.\r\n\r\nHotKeys: \r\nESC [Exit]\r\nCTRL + SHIFT + C [Show Slice Screen Tool]\r\nHOLD AND DRAG LEFT MOUSE BUTTON [Select region]\r\nCLICK INSIDE THE REGION [Move the region] \r\nCLICK OUT OF REGION [Deselect region]\r\nDOUBLE CLICK INSIDE REGION [Slice] \r\nAfter slicing you can past the image with CTRL + V in some text editor i.e. MS Word.";
            m_strInfoText = " Help (Ctrl+h)";
            // Size label starts at zero size; Paint rewrites it while dragging and
            // HideWindowWithDimmer resets it.
            m_strSize = "[0x0]" + m_strInfoText;
 

            //!< Start Hook within constructor
            m_Hook = new UserActivityHook(false, true);
            // The hook's key events are how the hidden form learns about Ctrl+Shift+C and Ctrl+H.
            m_Hook.KeyDown += new KeyEventHandler(MyKeyDown);
            m_Hook.KeyUp += new KeyEventHandler(MyKeyUp);

        }

        //!< ** Private functions *************************************************
        protected override CreateParams CreateParams
        {
            // Adds the tool-window extended style, which keeps the window off the taskbar and out
            // of the Alt+Tab list.
            get 
            {
                //!< Tool window style
                const int WS_EX_TOOLWINDOW = 0x80;
                CreateParams baseParams = base.CreateParams;
                baseParams.ExStyle |= WS_EX_TOOLWINDOW;
                return baseParams;
            }
        }

        /// <summary>
        /// Hides the form just after it loads, so it waits in the background until the hotkey is
        /// pressed.
        /// </summary>
        private void FMain_Load(object sender, EventArgs e)
        {
            try
            {
                // All later drawing and visibility changes go through m_Handle, this form.
                m_Handle = this;
                // TopMost false marks the overlay as closed; MyKeyDown only opens it, and KeyPress
                // only closes it, based on this flag.
                m_Handle.TopMost = false;
                m_Handle.Visible = false;
            }
            catch (Exception)
            {
                MessageBox.Show("Can not handle form load event. Restart the application.");
            }
        }

        /// <summary>
        /// Finds the screen whose bounds contain the mouse and moves and resizes the form to cover
        /// it. Example: a monitor at X 1920, width 1280, with the cursor at (2000, 300) gives
        /// Location (1920, 0) and m_ScreenWindow.X 1920. If no screen matches, the form keeps its
        /// old bounds; if several match, the last one wins.
        /// </summary>
        private void GetScreen()
        {
            //!< Find the location of current screen
            foreach (Screen s in Screen.AllScreens)
            {
                //!< Screen position yields rectangle that represents "All Screens"
                if (s.Bounds.Contains(MousePosition))
                {
                    this.Width = s.Bounds.Width;
                    this.Height = s.Bounds.Height;
                    this.Location = s.Bounds.Location;
                    m_ScreenWindow = s.Bounds;
                }
            }
        }

        private void Main_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                //!< Check if it is in the program state
                programState = ProgramState.Drawing;
                // Each press starts a zero-size box at the press point.
                m_StartPoint = new Point(e.X, e.Y);
                m_TmpRectangleBox.X = m_StartPoint.X;
                m_TmpRectangleBox.Width = 0;
                m_TmpRectangleBox.Y = m_StartPoint.Y;
                m_TmpRectangleBox.Height = 0;

                // A press inside the current selection moves it; any other press replaces the
                // selection with the zero-size box, which drops the old one.
                if (MousePositionInRectangle(m_RectangleBox))
                {
                    programState = ProgramState.Moving;
                }
                else
                {
                    m_RectangleBox = m_TmpRectangleBox;
                    Invalidate();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute mouse down event! Try again later.");
            }
        }

        private void Main_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                //!< Check if it is in the program state
                m_Cursor = Cursors.Arrow;
                // Only a drag ends here; Idle lets the next Paint take the temporary box as the
                // selection, and a Moving state is left as it is.
                if (programState == ProgramState.Drawing)
                {
                    programState = ProgramState.Idle;

                    m_Handle.Invalidate();
                } 
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute mouse up event! Try again later.");
            }
        }

        private void Main_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                //!< Check if it is in the program state
                if ((e.Button == MouseButtons.Left) && (programState == ProgramState.Drawing))
                {
                    // Normalizes the drag. Example: start (300, 200) and mouse (250, 260) give X
                    // 250, width 50, Y 200, height 60.
                    if (e.X < m_StartPoint.X)
                    {
                        m_TmpRectangleBox.X = e.X;
                        m_TmpRectangleBox.Width = m_StartPoint.X - e.X;
                    }
                    else
                    {
                        m_TmpRectangleBox.X = m_StartPoint.X;
                        m_TmpRectangleBox.Width = e.X - m_StartPoint.X;
                    }
                        
                    if (e.Y < m_StartPoint.Y)
                    {
                        m_TmpRectangleBox.Y = e.Y;
                        m_TmpRectangleBox.Height = m_StartPoint.Y - e.Y;
                    }
                    else
                    {
                        m_TmpRectangleBox.Y = m_StartPoint.Y;
                        m_TmpRectangleBox.Height = e.Y - m_StartPoint.Y;
                    }
                    // Keeps the box 1 px inside the screen by shifting it, not shrinking it.
                    // Example: width 1280, X 1200, box width 100 gives Right 1300, so X becomes
                    // 1179 and Right 1279.
                    if (m_TmpRectangleBox.Right >= (m_ScreenWindow.Width - 1))
                    {
                        m_TmpRectangleBox.X = (m_ScreenWindow.Width - 1) - m_TmpRectangleBox.Width;
                    }
                    if (m_TmpRectangleBox.Left < 1)
                    {
                        m_TmpRectangleBox.X = 1;
                    }

                    if (m_TmpRectangleBox.Top < 1)
                    {
                        m_TmpRectangleBox.Y = 1;
                    }
                    if (m_TmpRectangleBox.Bottom > (m_ScreenWindow.Height - 1))
                    {
                        m_TmpRectangleBox.Y = (m_ScreenWindow.Height - 1) - m_TmpRectangleBox.Height;
                    }

                    //!< Invalidate form
                    m_Handle.Invalidate();
                }
                else if ((e.Button == MouseButtons.Left) && (programState == ProgramState.Moving))
                {
                    // Adds the offset since the last move only while that edge of the box has
                    // room; the clamps below then pull any overshoot back inside.
                    if ((e.X > m_StartPoint.X) && (m_RectangleBox.Right < (m_ScreenWindow.Width - 1)))
                    {
                        m_RectangleBox.X += e.X - m_StartPoint.X;
                    }
                    else if ((e.X < m_StartPoint.X) && (m_TmpRectangleBox.Left > 1))
                    {
                        m_RectangleBox.X -= m_StartPoint.X - e.X;
                    }
                        
                    if ((e.Y > m_StartPoint.Y) && (m_RectangleBox.Bottom < (m_ScreenWindow.Height - 1)))
                    {
                        m_RectangleBox.Y += e.Y - m_StartPoint.Y;
                    }
                    else if ((e.Y < m_StartPoint.Y) && (m_RectangleBox.Top > 1))
                    {
                        m_RectangleBox.Y -= m_StartPoint.Y - e.Y;
                    }
                        
                    // Same 1 px screen-edge clamps as for a drag, applied to the selection being
                    // moved.
                    if (m_RectangleBox.Right >= (m_ScreenWindow.Width - 1))
                    {
                        m_RectangleBox.X = (m_ScreenWindow.Width - 1) - m_RectangleBox.Width;
                    }
                    if (m_RectangleBox.Left < 1)
                    {
                        m_RectangleBox.X = 1;
                    }

                    if (m_RectangleBox.Top < 1)
                    {
                        m_RectangleBox.Y = 1;
                    }
                    if (m_RectangleBox.Bottom > (m_ScreenWindow.Height - 1))
                    {
                        m_RectangleBox.Y = (m_ScreenWindow.Height - 1) - m_RectangleBox.Height;
                    }

                    //!< Invalidate form
                    m_Handle.Invalidate();

                    //!< Update start point position
                    m_StartPoint = e.Location;
                }

                // With no button held, only the hover cursor changes: a hand inside the selection,
                // an arrow elsewhere.
                if (e.Button == MouseButtons.None)
                {
                    //!< Check if it is not in the program state
                    bool b_MouseInside = MousePositionInRectangle(m_RectangleBox);
                    
                    if (b_MouseInside)
                    {
                        m_Cursor = Cursors.Hand;
                    }
                    else if (b_MouseInside || (m_Cursor != Cursors.Arrow))
                    {
                        m_Cursor = Cursors.Arrow;
                    }
                }
                
                //!< Change the cursor 
                Cursor = m_Cursor;
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute mouse move event! Try again later.");
            }
        }

        private void Main_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                //!< Change the cursor 
                Cursor = m_Cursor;

                //!< Display help on the bottom of the screen
                if (m_bHelpEnabled)
                {
                    // The help panel fills the bottom 200 px; rectHelpText starts the text 10 px in
                    // from the left and 10 px below the panel top.
                    Rectangle rectHelp = new Rectangle(0, m_ScreenWindow.Height - 200, m_ScreenWindow.Width, 200);
                    // Help panel fills the bottom 200 px of the screen; its text starts 10 px in
                    // and 10 px below the panel top.
                    Rectangle rectHelpText = new Rectangle(10, m_ScreenWindow.Height - 190, m_ScreenWindow.Width, 200);
                    Region regionHelp = new Region(rectHelp);
                    e.Graphics.FillRegion(Brushes.Red, regionHelp);
                    regionHelp.Dispose();
                    e.Graphics.DrawRectangle(Pens.Transparent, rectHelp);
                    e.Graphics.DrawString(m_strAbout, m_FontSizeAbout, Brushes.White, rectHelpText, System.Drawing.StringFormat.GenericTypographic);
                }

                //!< Check program state
                if (programState == ProgramState.Drawing)
                {
                    // IsEmpty is true only when all four fields are zero, as after ResetRectangle.
                    if (!m_TmpRectangleBox.IsEmpty)
                    {
                        m_Cursor = Cursors.Cross;
                        // Shows the live size. Example: a 120 by 80 drag shows "[120x80]" followed
                        // by the help hint.
                        m_strSize = "[" + m_TmpRectangleBox.Width + "x" + m_TmpRectangleBox.Height + "]" + m_strInfoText;
                        e.Graphics.DrawRectangle(m_PenMarker, m_TmpRectangleBox);
                    }
                }
                else if (programState == ProgramState.Idle)
                {
                    if (!m_TmpRectangleBox.IsEmpty)
                    {
                        m_Cursor = Cursors.Arrow;
                        e.Graphics.DrawRectangle(m_PenHotSpot, m_TmpRectangleBox);
                        // Turns the finished drag into the selection that hit tests, moves and
                        // capture use.
                        m_RectangleBox = m_TmpRectangleBox;
                    }
                }
                else if (programState == ProgramState.Moving)
                {
                    //!< Moving rectangle box
                    if (!m_RectangleBox.IsEmpty)
                    {
                        m_Cursor = Cursors.NoMove2D;
                        e.Graphics.DrawRectangle(m_PenHotSpot, m_RectangleBox);
                    }
                }

                //!< Draw text in bounding box
                e.Graphics.DrawString(m_strSize, m_FontSize, Brushes.OrangeRed, m_Handle.Width / 2 - (m_strSize.Length * 3), 6);


        }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute paint event! Try again later.");
            }
        }

        private void Main_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                //!< ESC key is pressed, hide the window
                if ((e.KeyChar == (char)Keys.Escape) && m_Handle.TopMost)
                {
                    HideWindowWithDimmer(true);
                }

            }
            catch (Exception)
            {
            }
        }

        //!< Acquire screen and copy to clipboard
        private void Main_DoubleClick(object sender, EventArgs e)
        {
            // Converts the selection to screen coordinates. Example: box (10, 20) on a screen at X
            // 1920 gives a capture at (1930, 20).
            Rectangle rec = new Rectangle(m_RectangleBox.X + m_ScreenWindow.X, m_RectangleBox.Y + m_ScreenWindow.Y, m_RectangleBox.Width, m_RectangleBox.Height);
            // Only a double-click inside the selection captures; anywhere else it does nothing.
            if (MousePositionInRectangle(m_RectangleBox))
            {
                Bitmap bmpScreenShot = ScreenShot(rec);

                //!< put image on clipboard
                Clipboard.SetImage(bmpScreenShot);
                // Hides at once with no fade.
                HideWindowWithDimmer(false);
            }
        }

        //!< Make screen shot
        private Bitmap ScreenShot(Rectangle rc)
        {
            // Copies the screen pixels at rc into a new bitmap at its origin. If any step throws,
            // a message is shown and the bitmap stays null if its creation failed; a zero width or
            // height makes the Bitmap constructor throw.
            Bitmap bmpScreenShot = null;
            try
            {
                bmpScreenShot = new Bitmap(rc.Width, rc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics screenShot = Graphics.FromImage(bmpScreenShot);
                screenShot.CopyFromScreen(rc.Left, rc.Top, 0, 0, rc.Size, CopyPixelOperation.SourceCopy);
                screenShot.Dispose();
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not make screen shot! Try again later.");
            }

            return bmpScreenShot;
        }

        //!< Bounding box location
        private bool MousePositionInRectangle(Rectangle _box)
        {
            // Compares the screen cursor position with the box shifted by the screen origin, using
            // strict bounds so the border itself counts as outside. Example: box X 10 to 110 on a
            // screen at 0 counts cursor X 11 to 109 only.
            try
            {
                //!< Calculate the position of the cursor
                Point point = Cursor.Position;
                int bLeft = m_ScreenWindow.X + _box.Left;
                int bRight = m_ScreenWindow.X + _box.Right;
                int bTop = m_ScreenWindow.Y + _box.Top;
                int bBottom = m_ScreenWindow.Y + _box.Bottom;
                if (((point.X > bLeft) && (point.X < bRight)) && (point.Y > bTop) && (point.Y < bBottom))
                {
                    return true;
                }

            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute bounding box event! Try again later.");
            }

            return false;
        }

        //!< Hide window
        private void HideWindowWithDimmer(bool bWithDimmer)
        {
            // Resets the label, paints the form black, zeroes both boxes and sets the arrow cursor
            // before the fade, so nothing old shows the next time the overlay opens.
            try
            {
                //!< Reset text for size [0x0]
                m_strSize = "[0x0]" + m_strInfoText;

                //!< Clear window
                Graphics myGraphics = m_Handle.CreateGraphics();
                myGraphics.Clear(System.Drawing.Color.Black);
                myGraphics.Dispose();
                // Rectangle is a struct, so ResetRectangle changes only its copy; the result must
                // be assigned back.
                m_TmpRectangleBox = ResetRectangle(m_TmpRectangleBox);
                m_RectangleBox = ResetRectangle(m_RectangleBox);
                m_Cursor = Cursors.Arrow;

                //!< Reset visibility
                DimmerOut(bWithDimmer);
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute exit event! Try again later.");
            }
        }

        //!< Reset rectangle
        private Rectangle ResetRectangle(Rectangle r)
        {
            try
            {
                r.X = 0;
                r.Y = 0;
                r.Width = 0;
                r.Height = 0;
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not execute reset rectangle event! Try again later.");
            }
            return r;
        }

        //!< Global key down
        public void MyKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The hotkey checks run before the flags are updated, so they see only the keys
                // held before this one.
                Keys key = e.KeyCode;

                //!< ENABLE OR DISABLE HELP
                if (m_bControlKeyDown && (key == Keys.H))
                {
                    m_bHelpEnabled = !m_bHelpEnabled;
                    Invalidate();
                }
                //!< Double key pressed event
                if (m_bControlKeyDown && m_bShiftKeyDown && (key == Keys.C) && !m_Handle.TopMost)
                {
                    GetScreen();
                    DimmerIn();
                }
                //!< Double key pressed event
                if (!m_bControlKeyDown)
                {
                    // With Ctrl up, a Ctrl key sets its flag, a Shift key sets the Shift flag, and
                    // any other key leaves Ctrl cleared.
                    if ((key == Keys.LControlKey) || ((key == Keys.RControlKey) && !m_bControlKeyDown))
                    {
                        if (m_bControlKeyDown) { e.Handled = true; return; }
                        m_bControlKeyDown = true;
                    }
                    else if ((key == Keys.LShiftKey) || (key == Keys.RShiftKey)) { m_bShiftKeyDown = true; }
                    else { m_bControlKeyDown = false; }
                }
                else
                {
                    // With Ctrl down, a Shift key sets its flag and any other key clears it. A
                    // repeat while Shift is held is marked handled and returns early. So Ctrl,
                    // then Shift, then C opens the overlay, and the C then clears the Shift flag.
                    if ((key == Keys.LShiftKey) || ((key == Keys.RShiftKey)))
                    {
                        if (m_bShiftKeyDown) { e.Handled = true; return; }
                        m_bShiftKeyDown = true;
                    }
                    else { m_bShiftKeyDown = false; }
                }
            }
            catch (Exception)
            {
            }
        }

        //!< Global key up
        public void MyKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                Keys key = e.KeyCode;

                // Releasing either Ctrl or either Shift key clears its flag.
                if ((key == Keys.LControlKey) || (key == Keys.RControlKey))
                {
                    m_bControlKeyDown = false;
                }

                if ((key == Keys.LShiftKey) || (key == Keys.RShiftKey))
                {
                    m_bShiftKeyDown = false;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Can not handle key up event! Try again later.");
            }
        }

        //!< DIM IN
        private void DimmerIn()
        {
            // Made visible and topmost before the fade so each opacity step is shown.
            m_Handle.Visible = true;
            m_Handle.TopMost = true;

            try
            {
                //!< Fade in dimmer
                for (double i = 0; i < m_Dimmer; i += m_DimmerSpeed)
                {
                    m_Handle.Opacity = i;
                }
            }
            catch (Exception)
            {
                m_Handle.Opacity = m_Dimmer;
            }
        }

        //!< DIM OUT OR CLOSE WITHOUT DIMMER
        private void DimmerOut(bool bWithDimmer)
        {
            try
            {
                //!< Fade out dimmer
                if (bWithDimmer)
                {
                    // Fades down from m_Dimmer when asked to, otherwise drops to 0 at once; a
                    // failure also drops to 0.
                    for (double i = m_Dimmer; i > 0; i -= m_DimmerSpeed)
                    {
                        m_Handle.Opacity = i;
                    }
                }
                else
                {
                    m_Handle.Opacity = 0;
                }
            }
            catch (Exception)
            {
                m_Handle.Opacity = 0;
            }
            // Always hidden and marked not topmost at the end, which lets MyKeyDown open the
            // overlay again.
            m_Handle.TopMost = false;
            m_Handle.Visible = false;
        }
    }
}
