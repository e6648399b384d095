/*
 * Entry point that runs one copy of the overlay. If SingleInstance reports another running copy,
 * it passes that copy a version string; otherwise it starts FMain.
 */
using System;
using System.Windows.Forms;
                
namespace ScreenCapture
{
    static class Program
    {
        /// <summary>
        /// The clipboard calls in FMain need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        { 
            //!< get the application version
            String version = null;
            System.Version v = new System.Version(Application.ProductVersion);
            // Builds "Major.Minor.Build." with a trailing dot, e.g. "1.0.3.".
            version = String.Format("{0}.{1}.{2}.", v.Major, v.Minor, v.Build);
            if (SingleInstance.ThisProcessIsAlreadyRunning())
            {
                SingleInstance.SetFocusToPreviousInstance(version);
            }
            else
            {
                //!< run the application
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FMain());
            }
        }   
    }
}
