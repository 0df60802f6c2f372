// Stand-in for the pendant's UI kit: forms shown inside the pendant's screen with a command bar,
// menus, list view, labels, message window and string resources, built on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    public class TpsResourceManager
    {
        private ResourceManager _resourceManager;

        public TpsResourceManager(string baseName, Assembly assembly)
        {
            _resourceManager = new ResourceManager(baseName, assembly);
        }

        public string GetString(string key)
        {
            return _resourceManager.GetString(key);
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class MainMenu
    {
        private List<MenuItem> _menuItems = new List<MenuItem>();

        public List<MenuItem> MenuItems
        {
            get { return _menuItems; }
        }
    }

    public class MenuItem
    {
        private bool _enabled = true;
        private List<MenuItem> _menuItems = new List<MenuItem>();

        public event EventHandler Click;
        public event EventHandler EnabledChanged;

        public string Text { get; set; }
        public int Width { get; set; }
        public bool DockToRight { get; set; }
        public bool Checked { get; set; }

        public List<MenuItem> MenuItems
        {
            get { return _menuItems; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (EnabledChanged != null)
                {
                    EnabledChanged(this, EventArgs.Empty);
                }
            }
        }

        public void PerformClick()
        {
            if (_enabled && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A form of the pendant: a control shown in front of its parent and filling it, with its Menu
    /// drawn as a command bar along its bottom.
    /// </summary>
    public class TpsForm : UserControl
    {
        private Panel _commandBar = new Panel();

        public TpsForm()
        {
            _commandBar.Dock = DockStyle.Bottom;
            _commandBar.Height = 48;
            Controls.Add(_commandBar);
        }

        public event EventHandler Closed;

        public MainMenu Menu { get; set; }

        public void ShowMe(Control parent)
        {
            if (_commandBar.Controls.Count == 0 && Menu != null)
            {
                foreach (MenuItem item in Menu.MenuItems)
                {
                    _addCommand(item);
                }
            }
            Bounds = parent.ClientRectangle;
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            parent.Controls.Add(this);
            BringToFront();
        }

        public void CloseMe()
        {
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
            }
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        private void _addCommand(MenuItem item)
        {
            Button button = new Button();
            button.Text = item.Text;
            button.Width = item.Width > 0 ? item.Width : Width / 5;
            button.Dock = item.DockToRight ? DockStyle.Right : DockStyle.Left;
            button.Enabled = item.Enabled;
            item.EnabledChanged += delegate { button.Enabled = item.Enabled; };
            button.Click += delegate { _onCommandClick(button, item); };
            _commandBar.Controls.Add(button);
            if (!item.DockToRight)
            {
                button.BringToFront();
            }
        }

        private void _onCommandClick(Button button, MenuItem item)
        {
            if (item.MenuItems.Count == 0)
            {
                item.PerformClick();
                return;
            }
            ContextMenuStrip popup = new ContextMenuStrip();
            foreach (MenuItem subItem in item.MenuItems)
            {
                ToolStripMenuItem choice = new ToolStripMenuItem(subItem.Text);
                choice.Checked = subItem.Checked;
                choice.Click += delegate { subItem.PerformClick(); };
                popup.Items.Add(choice);
            }
            popup.Show(button, Point.Empty, ToolStripDropDownDirection.AboveRight);
        }
    }

    /// <summary>
    /// A list view with one selected row, activated by a tap.
    /// </summary>
    public class ListView : System.Windows.Forms.ListView
    {
        public ListView()
        {
            MultiSelect = false;
            FullRowSelect = true;
            Activation = ItemActivation.OneClick;
        }

        public bool ShowNumberOfItems { get; set; }

        public bool ShowSelection
        {
            get { return !HideSelection; }
            set { HideSelection = !value; }
        }

        public ListViewItem SelectedItem
        {
            get { return SelectedItems.Count == 0 ? null : (ListViewItem)SelectedItems[0]; }
        }

        /// <summary>
        /// Orders the rows by their first column.
        /// </summary>
        public new void Sort()
        {
            System.Windows.Forms.ListViewItem[] rows = new System.Windows.Forms.ListViewItem[Items.Count];
            Items.CopyTo(rows, 0);
            Array.Sort(rows, (a, b) => string.Compare(a.Text, b.Text));
            Items.Clear();
            Items.AddRange(rows);
        }
    }

    public class ListViewItem : System.Windows.Forms.ListViewItem
    {
        public ListViewItem(string text) : base(text)
        {
        }
    }

    public class ColumnHeader : System.Windows.Forms.ColumnHeader
    {
    }

    public class TpsLabel : Label
    {
    }

    /// <summary>
    /// A message window that does not block: each button closes it, then calls the callback, if
    /// one is given, with the button as sender.
    /// </summary>
    public static class GTPUMessageBox
    {
        public static void Show(Control parent, EventHandler callback, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Show(parent, callback, text, caption, icon,
                Regex.Matches(buttons.ToString(), "OK|[A-Z][a-z]+").Cast<Match>().Select(m => m.Value).ToArray());
        }

        public static void Show(Control parent, EventHandler callback, string text, string caption,
            MessageBoxIcon icon, string[] buttons)
        {
            Form box = new Form();
            box.Text = caption;
            box.ClientSize = new Size(420, 160);
            box.StartPosition = FormStartPosition.CenterScreen;
            Label message = new Label();
            message.Text = text;
            message.Dock = DockStyle.Fill;
            message.Padding = new Padding(10);
            FlowLayoutPanel buttonBar = new FlowLayoutPanel();
            buttonBar.Dock = DockStyle.Bottom;
            buttonBar.FlowDirection = FlowDirection.RightToLeft;
            buttonBar.Height = 40;
            foreach (string name in buttons ?? new string[] { "OK" })
            {
                Button button = new Button();
                button.Text = name;
                button.Click += delegate
                {
                    box.Close();
                    if (callback != null)
                    {
                        callback(button, EventArgs.Empty);
                    }
                };
                buttonBar.Controls.Add(button);
            }
            box.Controls.Add(message);
            box.Controls.Add(buttonBar);
            box.Show(parent == null ? null : parent.FindForm());
        }
    }
}
