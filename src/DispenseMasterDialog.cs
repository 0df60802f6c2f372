/*
 * Gives the dispense dialogs a common frame on a TpsForm. A panel fills the form and holds a small
 * dry-mode picture box, and a Cancel menu item docked right closes the dialog through CloseMe. The
 * dispense system and resource manager passed in are kept in protected fields for subclasses. The
 * Cancel item joins Menu only when CancelItemEnabled is set to true, and that setter needs Menu to
 * be assigned first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Processes.Dispense;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Dialogs
{
    /// <summary>
    /// Base of the dispense process dialogs: the content area above the command bar, the dry-mode
    /// picture and a Cancel item that closes the dialog.
    /// </summary>
    public class DispenseMasterDialog : TpsForm
    {
        #region Constructors
        public DispenseMasterDialog(DispenseSystem dpSys, TpsResourceManager tpsRM)
        {
            _dispenseSystem = dpSys;
            _tpsRm = tpsRM;
            _mainPanel = new Panel();
            _mainPanel.Dock = DockStyle.Fill;
            _picDPdrymode = new PictureBox();
            // At x 576 with width 48 the picture ends at 624, which is 16 pixels short of the
            // right edge of a 640-wide panel.
            _picDPdrymode.Location = new Point(576, 48);
            _picDPdrymode.Size = new Size(48, 40);
            _picDPdrymode.BackColor = Color.LightSkyBlue;
            _picDPdrymode.BorderStyle = BorderStyle.FixedSingle;
            _mainPanel.Controls.Add(_picDPdrymode);
            Controls.Add(_mainPanel);
            // Docking lays out the front-most control last, so bringing the Fill panel to the
            // front makes it take only the space left by controls the base docked earlier, instead
            // of running under them.
            _mainPanel.BringToFront();
            _cancelItem = new MenuItem();
            _cancelItem.DockToRight = true;
            _cancelItem.Click += _onCancelItemClick;
        }
        #endregion

        #region Properties
        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        public MenuItem CancelItem
        {
            get { return _cancelItem; }
        }

        /// <summary>
        /// While true the Cancel item stands on the right of the command bar of Menu.
        /// </summary>
        public bool CancelItemEnabled
        {
            get { return _cancelItemEnabled; }
            set
            {
                _cancelItemEnabled = value;
                // The width is a fifth of the form's width at the moment the property is set, for
                // example 128 for a 640-wide form; a later resize does not change it.
                _cancelItem.Width = Width / 5;
                // Removing the item first means that setting true more than once still leaves a
                // single entry, and that setting false leaves the item out; a re-added item goes
                // to the end of the list.
                Menu.MenuItems.Remove(_cancelItem);
                if (value)
                {
                    Menu.MenuItems.Add(_cancelItem);
                }
            }
        }
        #endregion

        private void _onCancelItemClick(object sender, EventArgs e)
        {
            CloseMe();
        }

        #region Member variables
        protected DispenseSystem _dispenseSystem;
        protected TpsResourceManager _tpsRm;
        protected PictureBox _picDPdrymode;
        private Panel _mainPanel;
        private MenuItem _cancelItem;
        private bool _cancelItemEnabled;
        #endregion
    }
}
