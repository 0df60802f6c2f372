/*
 * Opens a 640x480 window and builds a DispenseSystem and a DataShortcut from the optional
 * arguments. It shows the shortcut's data view inside the window and uses the view's text as the
 * window title. Closing the view disposes the shortcut and closes the window, which ends the
 * message loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Processes.Dispense;
using DRAVEVIO.Robotics.Tps.Resources;

namespace Example
{
    /// <summary>
    /// Does the pendant's part: a screen of 640x480 that opens the data view through DataShortcut.
    /// Arguments: [type] [task].
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs the main thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Form window = new Form();
            window.ClientSize = new Size(640, 480);
            TpsResourceManager rm = new TpsResourceManager(
                "DRAVEVIO.Robotics.Processes.Dispense.Strings", typeof(DataShortcut).Assembly);
            DispenseSystem dpSys = new DispenseSystem();
            // A missing argument is passed as null, so with a single argument the task is null.
            DataShortcut shortcut = new DataShortcut(dpSys, rm,
                args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
            shortcut.DataView.ShowMe(window);
            window.Text = shortcut.DataView.Text;
            // The shortcut is disposed before the window closes, because closing the main form
            // makes Application.Run return.
            shortcut.DataView.Closed += delegate
            {
                shortcut.Dispose();
                window.Close();
            };
            Application.Run(window);
        }
    }
}
