// Stand-in for the pendant's controls: its fonts and the editors of RAPID data values, which read
// and write the shared controller model.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid.Logical;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public static class TpsFont
    {
        public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
        public static readonly Font Font11b = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold);
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
        public static readonly Font Font13 = new Font(FontFamily.GenericSansSerif, 13);
    }

    /// <summary>
    /// Edits the value of a RAPID data instance, or of its element Indexes (from 1) when it is an
    /// array.
    /// </summary>
    public class TpsCtrlRapidDataEditValue : TpsForm
    {
        private Label _lblName = new Label();
        private TextBox _txtValue = new TextBox();
        private RapidDataInfo _rapidDataInfo;

        public TpsCtrlRapidDataEditValue()
        {
            _lblName.Location = new Point(10, 20);
            _lblName.Size = new Size(600, 25);
            _lblName.Font = TpsFont.Font12b;
            _txtValue.Location = new Point(10, 60);
            _txtValue.Width = 600;
            _txtValue.Font = TpsFont.Font13;
            Controls.Add(_lblName);
            Controls.Add(_txtValue);
            Menu = new MainMenu();
            Menu.MenuItems.Add(NewCommand("OK", _onOkClick));
            Menu.MenuItems.Add(NewCommand("Cancel", _onCancelClick));
        }

        public int Indexes { get; set; }
        public string NewValueAsString { get; private set; }
        public DialogResult DialogResult { get; private set; }

        public void Init(RapidDataInfo rapidDataInfo)
        {
            _rapidDataInfo = rapidDataInfo;
            _lblName.Text = rapidDataInfo.IsArray ?
                string.Format("{0}{{{1}}}", rapidDataInfo.Name, Indexes) :
                rapidDataInfo.Name;
            _txtValue.Text = rapidDataInfo.IsArray ?
                rapidDataInfo.Elements()[Indexes - 1] :
                rapidDataInfo.Value;
        }

        internal static MenuItem NewCommand(string text, EventHandler onClick)
        {
            MenuItem item = new MenuItem();
            item.Text = text;
            item.Width = 128;
            item.DockToRight = true;
            item.Click += onClick;
            return item;
        }

        private void _onOkClick(object sender, EventArgs e)
        {
            if (_rapidDataInfo.IsArray)
            {
                _rapidDataInfo.SetElement(Indexes - 1, _txtValue.Text);
            }
            else
            {
                _rapidDataInfo.Value = _txtValue.Text;
            }
            NewValueAsString = _txtValue.Text;
            DialogResult = DialogResult.OK;
            CloseMe();
        }

        private void _onCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            CloseMe();
        }
    }

    public class RapidDataArrayItem
    {
        public RapidDataArrayItem(int element, RapidDataInfo rapidDataInfo)
        {
            Element = element;
            RapidDataInfo = rapidDataInfo;
        }

        public int Element { get; private set; }
        public RapidDataInfo RapidDataInfo { get; private set; }
    }

    /// <summary>
    /// Lists the elements of a RAPID array with their values; a tap on one chooses it.
    /// </summary>
    public class TpsCtrlRapidDataArrayElements : TpsForm
    {
        private ListView _lvElements = new ListView();
        private ListViewItem _chosenRow;

        public TpsCtrlRapidDataArrayElements()
        {
            _lvElements.Size = new Size(640, 330);
            _lvElements.View = View.Details;
            _lvElements.Font = TpsFont.Font13;
            _lvElements.Columns.Add("Element", 180);
            _lvElements.Columns.Add("Value", 440);
            _lvElements.ItemActivate += _onElementActivate;
            Controls.Add(_lvElements);
            Menu = new MainMenu();
            Menu.MenuItems.Add(TpsCtrlRapidDataEditValue.NewCommand("Close", delegate { CloseMe(); }));
        }

        public event EventHandler SelectedArrayItemChanged;

        public RapidDataArrayItem SelectedArrayItem { get; private set; }

        public void Init(RapidDataInfo rapidDataInfo)
        {
            _lvElements.Items.Clear();
            string[] elements = rapidDataInfo.Elements();
            for (int i = 1; i <= elements.Length; i++)
            {
                ListViewItem row = new ListViewItem(string.Format("{0}{{{1}}}", rapidDataInfo.Name, i));
                row.SubItems.Add(elements[i - 1]);
                row.Tag = new RapidDataArrayItem(i, rapidDataInfo);
                _lvElements.Items.Add(row);
            }
        }

        public void UpdateSelectedElement(string newValue)
        {
            _chosenRow.SubItems[1].Text = newValue;
        }

        private void _onElementActivate(object sender, EventArgs e)
        {
            _chosenRow = _lvElements.SelectedItem;
            SelectedArrayItem = (RapidDataArrayItem)_chosenRow.Tag;
            if (SelectedArrayItemChanged != null)
            {
                SelectedArrayItemChanged(this, EventArgs.Empty);
            }
        }
    }
}
