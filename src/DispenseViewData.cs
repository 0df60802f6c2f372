/*
 * Shows a list of dispense data instances of one chosen data type in one chosen dispensing task,
 * with each row's name, current value and module, and lets the user open an editor for a row. The
 * constructor resolves the task's scope, and UpdateRapidData gathers matching data from every
 * module in that scope; _loadRapidDataInstances then fills the list view. Activating the same row
 * twice, or pressing Edit after one activation, sets SelectedRapidDataInstance, whose change event
 * opens either an array-element picker or a value editor. The editor's Closed handler writes the
 * new value back into the row or into the array picker. The chosen task and type are static, so
 * they carry over to the next instance of the dialog.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.AddinSupport;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Rapid.Logical;
using DRAVEVIO.Robotics.Processes.Dialogs;
using DRAVEVIO.Robotics.Processes.SystemResources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Dispense  
{
    /// <summary>
    /// Dialog that keeps the task scope, the symbol being searched and the loaded rows in instance
    /// fields, and the current task and type in static fields shared by every instance.
    /// </summary>
    public class DispenseViewData : DispenseMasterDialog
    {
        #region Constructors
        /// <summary>
        /// Opens the view on the task chosen last, or on the first dispensing task if none has been
        /// chosen yet.
        /// </summary>
        public DispenseViewData(
            DispenseSystem dpSys, 
            TpsResourceManager tpsRM) :
            this(dpSys, 
                 tpsRM, 
                 null)
        {
        }

        /// <summary>
        /// The order of steps matters: the task and type must be known before InitializeComponent
        /// builds the menus, and the labels and menu items must exist before UpdateCheckedTask and
        /// UpdateCheckedType mark them. The browsers must exist before the task scope is resolved
        /// and the data is loaded.
        /// </summary>
        public DispenseViewData(
            DispenseSystem dpSys, 
            TpsResourceManager tpsRM,
            string selectedTaskName) :
            base(dpSys, 
                 tpsRM)
        {
            _dispenseSystem = dpSys;
            _tpsRm = tpsRM;
            _dpTasks = _dispenseSystem.DispensingTasks;

            // A null or empty argument keeps the static value from an earlier dialog, so reopening
            // the view returns to the task used last.
            _selectedTask = 
                String.IsNullOrEmpty(selectedTaskName) ?
                    _selectedTask : 
                    selectedTaskName;
            if (_selectedTask == null)
            {
                // Falls back to the first dispensing task when nothing was passed and nothing was
                // chosen before.
                _selectedTask = ((DispensingTask)_dpTasks[0]).TaskName;
            }
            if (_dclController == null)
            {
                _dclController = new Controller();
            }
            // A short-lived controller is used only to read the load-program grant; the result is
            // cached in _isAuthorized and decides later whether a row may be opened for editing.
            Controllers.Controller controller = 
                new Controllers.Controller();
            _isAuthorized = 
                controller.AuthorizationSystem.CheckDemandGrant(
                    Controllers.Grant.LoadRapidProgram);
            controller.Dispose();
            InitializeComponent();
            UpdateCheckedTask(_selectedTask);
            UpdateCheckedType(_selectedType);
            _rdBrowser = 
                new RapidDataBrowser();
            _scopeBrowser = 
                new ScopeBrowser();
            _rdic = 
                new RapidDataInfoCollection();
            // The task list is fetched once here and reused by RefreshDataView, so tasks added
            // later are not seen by this dialog.
            _tasks = _scopeBrowser.GetTasks();
            // Finds the scope whose name equals the selected task; if none matches, _taskUrl and
            // _scopeInfo stay unset.
            foreach (ScopeInfo scopeInfo in _tasks)
            {
                if (scopeInfo.Name == _selectedTask)
                {
                    _taskUrl = scopeInfo.TaskUrl;
                    // The task scope URL is the controller URL followed by the task URL, and it is
                    // the root whose modules UpdateRapidData searches.
                    _scopeInfo = 
                        new ScopeInfo("RAPID", 
                                      string.Format(
                                          "{0}{1}", 
                                          DclBase.ControllerUrl,
                                          _taskUrl),
                                      ScopeInfo.ScopeInfoType.TASK);
                    break;
                }
            }
            UpdateRapidData();
            // Subscribing here makes every successful set of SelectedRapidDataInstance open an
            // editor; Dispose removes the handler.
            SelectedRapidDataInstanceChanged += 
                _onSelectedDataInstanceChanged;
            _dispenseSystem.GlobalState.SimulatedChanged += 
                on_SimulatedChanged;
            // The dry-mode picture tracks the global dry flag, and on_SimulatedChanged keeps it
            // current afterwards.
            _picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Static, so a value set here before construction becomes the default task of the next
        /// dialog.
        /// </summary>
        public static string SelectedTask
        {
            get
            {
                return _selectedTask;
            }
            set
            {
                _selectedTask = value;
            }
        }
        /// <summary>
        /// Static; an empty or null value is replaced by the bead data type when the dialog updates
        /// its type checks.
        /// </summary>
        public static string SelectedType
        {
            get
            {
                return _selectedType;
            }
            set
            {
                _selectedType = value;
            }
        }
        public event EventHandler SelectedRapidDataInstanceChanged;

        /// <summary>
        /// Setting the value is the only path that opens an editor. Without the load-program grant,
        /// an access-denied box is shown, owned by the grandparent control, and the stored value
        /// and event are left unchanged.
        /// </summary>
        public RapidDataInfo SelectedRapidDataInstance
        {
            get
            {
                return _selectedRdInstance;
            }
            set
            {
                try
                {
                    if(!_isAuthorized)
                    {
                        GTPUMessageBox.Show(this.Parent.Parent, null, 
                            _tpsRm.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                            _tpsRm.GetString("VIEWFPSYS_TXT_UASVIEWLEVEL"),  
                            MessageBoxIcon.Error, 
                            MessageBoxButtons.OK);
                    }
                    else
                    {
                        _selectedRdInstance = value;
                        if (SelectedRapidDataInstanceChanged != null)
                        {
                            // Raises the change event, which this dialog handles in
                            // _onSelectedDataInstanceChanged.
                            SelectedRapidDataInstanceChanged(this, 
                                                             new EventArgs());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, 
                                                    "set SelectedRapidDataInstance", 
                                                    ex);
                }
            }
        }
        #endregion
        #region Methods

        #region private

        /// <summary>
        /// Builds the layout: type and task labels on top, the list view from y 110 to 322 with
        /// name, value and module columns, and a menu with Edit, Data types, Refresh and Task. Edit
        /// starts disabled and is enabled only after a row has been activated once. The task
        /// submenu gets one item per dispensing task, for at most the first four tasks.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // View data form
            //
            Size = new System.Drawing.Size(640, 390);
            Text = _tpsRm.GetString("OPTGLD_DATA_TXT_CAPTION");
            //
            // TpsListView
            //
            _tpsListView = new ListView();
            _cmnName = new ColumnHeader();
            _cmnName.Width = 180;
            _cmnName.Text = 
                _tpsRm.GetString("OPTGLD_DATA_COLHEAD_NAME");
            _cmnValue = new ColumnHeader();
            _cmnValue.Width = 264;
            _cmnValue.Text = 
                _tpsRm.GetString("OPTGLD_DATA_COLHEAD_VALUE");
            _cmnModule = new ColumnHeader();
            _cmnModule.Width = 200;
            _cmnModule.Text = 
                _tpsRm.GetString("OPTGLD_DATA_COLHEAD_MODULE");
            _tpsListView.Columns.Add(_cmnName);
            _tpsListView.Columns.Add(_cmnValue);
            _tpsListView.Columns.Add(_cmnModule);
            _tpsListView.Location = new System.Drawing.Point(0, 110);
            _tpsListView.Size = new System.Drawing.Size(640, 212);
            _tpsListView.View = System.Windows.Forms.View.Details;
            _tpsListView.Font = TpsFont.Font13;
            _tpsListView.ForeColor = System.Drawing.Color.Green;
            _tpsListView.BringToFront();
            _tpsListView.ShowNumberOfItems = true;
            _tpsListView.ShowSelection = true;
            _tpsListView.Scrollable = true;
            _tpsListView.ItemActivate += _onListViewItemClick;
            //
            // _lblDataType
            //
            _lblDataType = new TpsLabel();
            _lblDataType.Text = 
                _tpsRm.GetString("OPTGLD_DATA_LBL_TYPE");
            _lblDataType.Font = TpsFont.Font11b;
            _lblDataType.Size = new System.Drawing.Size(170, 25);
            _lblDataType.Location = new Point(10, 20);
            //
            // _lblDataTypeValue
            //
            _lblDataTypeValue = new TpsLabel();
            _lblDataTypeValue.Font = TpsFont.Font12b;
            _lblDataTypeValue.Size = new System.Drawing.Size(440, 25);
            _lblDataTypeValue.Location = new Point(180, 20);
            //
            // _lblTask
            //
            _lblTask = new TpsLabel();
            _lblTask.Text = 
                _tpsRm.GetString("OPTGLD_DATA_LBL_TASK");
            _lblTask.Font = TpsFont.Font12b;
            _lblTask.Size = new System.Drawing.Size(170, 25);
            _lblTask.Location = new Point(10, 50);
            //
            // _lblTaskValue
            //
            _lblTaskValue = new TpsLabel();
            _lblTaskValue.Font = TpsFont.Font12b;
            _lblTaskValue.Size = new System.Drawing.Size(300, 25);
            _lblTaskValue.Location = new Point(180, 50);
            //
            // _lblActionText
            //
            _lblActionText = new TpsLabel();
            _lblActionText.Font = TpsFont.Font10b;
            _lblActionText.Location = new Point(5, 92);
            _lblActionText.Size = 
                new System.Drawing.Size(624, 22);
            _lblActionText.Text = 
                _tpsRm.GetString("OPTGLD_DATA_LBL_ACTION");
            //
            // MainPanel
            //
            MainPanel.Controls.Add(_tpsListView);
            MainPanel.Controls.Add(_lblDataType);
            MainPanel.Controls.Add(_lblDataTypeValue);
            MainPanel.Controls.Add(_lblTask);
            MainPanel.Controls.Add(_lblTaskValue);
            MainPanel.Controls.Add(_lblActionText);
            //
            // _mainMenu
            //
            _mainMenu = new MainMenu();
            _miEditvalue = new MenuItem();
            _miEditvalue.Text = 
                _tpsRm.GetString("OPTGLD_DATA_CMD_EDIT");
            _miEditvalue.Width = Width / 5;
            _miEditvalue.DockToRight = false;
            _miEditvalue.Enabled = false;
            _miEditvalue.Click += _onEditValueClick;
            _mainMenu.MenuItems.Add(_miEditvalue);
            _miViewDataTypes = new MenuItem();
            _miViewDataTypes.Text = 
                _tpsRm.GetString("OPTGLD_DATA_CMD_DATATYPES");
            _miViewDataTypes.Width = Width / 5;
            _miViewDataTypes.DockToRight = false;
            _mainMenu.MenuItems.Add(_miViewDataTypes);
            _miBeadData = new MenuItem();
            _miBeadData.Text = "beaddata";
            _miBeadData.Width = 180;
            _miBeadData.Click += _onDataTypePressed;
            _miViewDataTypes.MenuItems.Add(_miBeadData);
            _miEquipData = new MenuItem();
            _miEquipData.Text = "equipdata";
            _miEquipData.Click += _onDataTypePressed;
            _miViewDataTypes.MenuItems.Add(_miEquipData);
            _miRefresh = new MenuItem();
            _miRefresh.Text = 
                _tpsRm.GetString("OPTGLD_DATA_CMD_REFRESH");
            _miRefresh.Width = Width / 5;
            _miRefresh.DockToRight = true;
            _miRefresh.Click += _onRefreshClick;
            _mainMenu.MenuItems.Add(_miRefresh);
            _miViewTasks = new MenuItem();
            _miViewTasks.Text = 
                _tpsRm.GetString("OPTGLD_COMMON_TXT_TASK");
            _miViewTasks.Width = Width / 5;
            _miViewTasks.DockToRight = true;
            _mainMenu.MenuItems.Add(_miViewTasks);
            _miDpTask1 = new MenuItem();
            _miDpTask1.Text = ((DispensingTask)_dpTasks[0]).TaskName;
            _miDpTask1.Click += _miDpTask1To4_Click;
            _miViewTasks.MenuItems.Add(_miDpTask1);
            // If more than 1
            if (_dpTasks.Count > 1)
            {
                _miDpTask2 = new MenuItem();
                _miDpTask2.Text = ((DispensingTask)_dpTasks[1]).TaskName;
                _miDpTask2.Click += _miDpTask1To4_Click;
                _miViewTasks.MenuItems.Add(_miDpTask2);
            }
            // If more than 2
            if (_dpTasks.Count > 2)
            {
                _miDpTask3 = new MenuItem();
                _miDpTask3.Text = ((DispensingTask)_dpTasks[2]).TaskName;
                _miDpTask3.Click += _miDpTask1To4_Click;
                _miViewTasks.MenuItems.Add(_miDpTask3);
            }
            // If more than 3
            if (_dpTasks.Count > 3)
            {
                _miDpTask4 = new MenuItem();
                _miDpTask4.Text = ((DispensingTask)_dpTasks[3]).TaskName;
                _miDpTask4.Click += _miDpTask1To4_Click;
                _miViewTasks.MenuItems.Add(_miDpTask4);
            }
            Menu = _mainMenu;
            CancelItemEnabled = true;
            CancelItem.Text = 
                _tpsRm.GetString("OPTGLD_COMMON_TXT_CLOSE");
        }

        /// <summary>
        /// Shared click handler for all task menu items; the item text is the task name. Picking
        /// the task that is already selected does nothing, so the list is not reloaded needlessly.
        /// </summary>
        private void _miDpTask1To4_Click(object sender, EventArgs e)
        {
            try
            {
                if (_selectedTask != ((MenuItem)sender).Text)
                {
                    _selectedTask = ((MenuItem)sender).Text;
                    UpdateCheckedTask(_selectedTask);
                    // A task change needs RefreshDataView, not only UpdateRapidData, because the
                    // task scope URL must be resolved again.
                    RefreshDataView();
                }
            }
            catch(System.Exception ex)
            {
                GTPUMessageBox.Show(this, 
                    null, 
                    string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_TASKCHANGEERROR"),ex.ToString()),
                    _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"), 
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Shared handler for the two data-type items. The task scope is unchanged, so only the
        /// data search is repeated.
        /// </summary>
        private void _onDataTypePressed(object sender, EventArgs e)
        {
            try
            {
                if (_selectedType != ((MenuItem)sender).Text)
                {
                    _selectedType = ((MenuItem)sender).Text;
                    UpdateCheckedType(_selectedType);
                    UpdateRapidData();
                }
            }
            catch (System.Exception ex)
            {
                GTPUMessageBox.Show(this, 
                    null, string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_TYPECHANGEERROR"), ex.ToString()),
                    _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"), 
                    MessageBoxIcon.Error, 
                    MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Opens the array picker for array data and the value editor otherwise. Both controls are
        /// created lazily on first use and then reused, with Init loading the new instance each
        /// time. _activeControl records which of them is now on top.
        /// </summary>
        private void _onSelectedDataInstanceChanged(object sender, EventArgs e)
        {
            try
            {
                if (SelectedRapidDataInstance.IsArray)
                {
                    if (_ctrlRdArrayElements == null)
                    {
                        _ctrlRdArrayElements =
                            new TpsCtrlRapidDataArrayElements();
                        _ctrlRdArrayElements.SelectedArrayItemChanged +=
                            _onSelectedArrayElementChanged;
                        _ctrlRdArrayElements.Closed +=
                            _onTpsCtrlRapidDataArrayElements_Closed;
                    }
                    _ctrlRdArrayElements.Init(SelectedRapidDataInstance);
                    _ctrlRdArrayElements.ShowMe(this);
                    _activeControl = _ctrlRdArrayElements;
                }
                else
                {
                    if (_ctrlRdEditvalue == null)
                    {
                        _createTpsCtrlRapidDataEditValue();
                    }
                    _ctrlRdEditvalue.Init(SelectedRapidDataInstance);
                    _ctrlRdEditvalue.ShowMe(this);
                    _activeControl = _ctrlRdEditvalue;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this,
                    "_onSelectedDataInstanceChanged",
                    ex);
            }
        }

        /// <summary>
        /// Edit opens the selected row only if it is the row activated last; _lastClickedItem is
        /// emptied on every reload, so Edit does nothing until a row has been activated again.
        /// </summary>
        private void _onEditValueClick(object sender, EventArgs e)
        {
            try
            {
                ListViewItem item = _tpsListView.SelectedItem;
                if (_lastClickedItem != string.Empty && 
                    item.Text == _lastClickedItem)
                {
                    SelectedRapidDataInstance = 
                        (RapidDataInfo)item.Tag;
                    // Runs after the setter has raised its event, so these are warnings shown
                    // alongside the editor rather than a block on opening it.
                    CheckState();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this,
                    "_onEditValueClick",
                    ex);
            }
        }

        /// <summary>
        /// Closing the array picker returns focus tracking to this dialog.
        /// </summary>
        private void _onTpsCtrlRapidDataArrayElements_Closed(
            object sender,EventArgs e)
        {
            try
            {
                _activeControl = this;
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this,
                    "_onTpsCtrlRapidDataArrayElements_Closed",
                    ex);
            }
        }
        
        /// <summary>
        /// On OK the new value is sent where it came from: into the array picker's selected element
        /// for array data, or into the value column of the selected row otherwise. On any other
        /// result, only _activeControl is restored to the picker or to this dialog.
        /// </summary>
        private void _onTpsCtrlRapidDataEditValue_Closed(
            object sender,EventArgs e)
        {
            try
            {
                if (((TpsCtrlRapidDataEditValue)sender).DialogResult ==
                    DialogResult.OK)
                {
                    if (SelectedRapidDataInstance.IsArray)
                    {
                        _ctrlRdArrayElements.UpdateSelectedElement(
                            _ctrlRdEditvalue.NewValueAsString);
                        _activeControl = _ctrlRdArrayElements;
                    }
                    else
                    {
                        UpdateSelectedInstance(
                            _ctrlRdEditvalue.NewValueAsString);
                        _activeControl = this;
                    }
                }
                else
                {
                    if (SelectedRapidDataInstance.IsArray)
                    {
                        _activeControl = _ctrlRdArrayElements;
                    }
                    else
                    {
                        _activeControl = this;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this,
                    "_onTpsCtrlRapidDataEditValue_Closed",
                    ex);
            }
        }

        /// <summary>
        /// Two-step activation: the first activation of a row enables Edit and remembers its text;
        /// a second activation of the same row opens it. For example, activating "b1" remembers
        /// "b1", activating "b1" again opens it, and activating "b2" in between only replaces the
        /// remembered text. Rows are matched by their displayed name.
        /// </summary>
        private void _onListViewItemClick(object sender, EventArgs e)
        {
            try
            {
                ListViewItem item =
                    ((ListView)sender).SelectedItem;
                if (_lastClickedItem != string.Empty && 
                    item.Text == _lastClickedItem)
                {
                    _lastClickedItem = item.Text;
                    SelectedRapidDataInstance = 
                        (RapidDataInfo)item.Tag;
                    CheckState();
                }
                else
                {
                    _miEditvalue.Enabled = true;
                    _lastClickedItem = item.Text;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this,
                    "_onListViewItemClick",
                    ex);
            }
        }

        /// <summary>
        /// The global state event may be raised off the UI thread, so the update is marshalled with
        /// Invoke, which blocks the caller until the picture is updated.
        /// </summary>
        private void on_SimulatedChanged(object sender, EventArgs e)
        {
            Invoke(new EventHandler(_invoke_SimulatedChanged),
                new object[] { sender, e});
        }

        private void _invoke_SimulatedChanged(object sender, EventArgs e)
        {
            _picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;
        }

        private void _onRefreshClick(object sender, EventArgs e)
        {
            try
            {
                RefreshDataView();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this,
                    "_onRefreshClick",
                    ex);
            }
        }

        /// <summary>
        /// Shows the task name and checks only the menu item whose text matches it. Items 2 to 4
        /// exist only when there are that many tasks, hence the null checks.
        /// </summary>
        private void UpdateCheckedTask(string selectedTaskName)
        {
            _lblTaskValue.Text = selectedTaskName;
            if (_miDpTask1 != null)
            {
                _miDpTask1.Checked = selectedTaskName == _miDpTask1.Text;
            }
            if (_miDpTask2 != null)
            {
                _miDpTask2.Checked = selectedTaskName == _miDpTask2.Text;
            }
            if (_miDpTask3 != null)
            {
                _miDpTask3.Checked = selectedTaskName == _miDpTask3.Text;
            }
            if (_miDpTask4 != null)
            {
                _miDpTask4.Checked = selectedTaskName == _miDpTask4.Text;
            }
        }

        /// <summary>
        /// An empty type defaults to the bead data type and is written back to the static field, so
        /// UpdateRapidData later searches for a real type.
        /// </summary>
        private void UpdateCheckedType(string selectedTypeName)
        {
            if (string.IsNullOrEmpty(selectedTypeName))
            {
                _selectedType = _miBeadData.Text;
                selectedTypeName = _selectedType;
            }
            _lblDataTypeValue.Text = selectedTypeName;
            _miBeadData.Checked = selectedTypeName == _miBeadData.Text;
            _miEquipData.Checked = selectedTypeName == _miEquipData.Text;
        }

        /// <summary>
        /// Rebuilds _rdic from scratch: the old rows are removed, the symbol to search is built,
        /// every module of the task scope is searched, and the results are passed to the list view.
        /// </summary>
        private void UpdateRapidData()
        {
            if (_rdic.Count != 0)
            {
                _rdic.RemoveRange(0, _rdic.Count);
            }
            string moduleName;
            // For the two menu types, the defining module is looked up by the bead data type name
            // for either type, and the path is task, module and type joined by slashes; with task
            // "T", module "M" and type "equipdata" this gives "T/M/equipdata". Any other type is
            // looked up under the fixed base module path.
            if (_selectedType == _miBeadData.Text || 
                _selectedType == _miEquipData.Text)
            {
                moduleName = SymbolSearch.FindDataTypeDefinition(_selectedTask, 
                    _miBeadData.Text, Controllers.RapidDomain.SymbolSearchMethod.Simple);
                _symbolInfo =
                    new SymbolInfo(
                        _selectedType, 
                        string.Format("{0}/{1}/{2}", 
                                      _taskUrl,
                                      moduleName, 
                                      _selectedType));
            }
            else
            {
                _symbolInfo =
                    new SymbolInfo(
                        _selectedType, 
                        string.Format("{0}{1}{2}",
                                      _taskUrl,
                                      _baseModuleUrl,
                                      _selectedType));
            }
            // Results from each module are appended, so a type defined in several modules yields
            // rows from all of them.
            foreach (ScopeInfo scopeInfo in 
                     _scopeBrowser.GetModules(_scopeInfo))
            {
                RapidDataInfoCollection rdic =
                    _rdBrowser.GetRapidData(scopeInfo.Url, 
                                            _symbolInfo,
                                            false,
                                            Dcl.Rapid.SymbolSearchMethod.Simple);
                _rdic.AddRange(rdic);
            }
            _loadRapidDataInstances();
        }

        /// <summary>
        /// Resolves the scope of the selected task again from the cached task list and reloads the
        /// data. If the name is not found, the previous scope is kept.
        /// </summary>
        private void RefreshDataView()
        {
            foreach (ScopeInfo scopeInfo in
                     _tasks)
            {
                if (scopeInfo.Name == _selectedTask)
                {
                    _taskUrl = scopeInfo.TaskUrl;
                    _scopeInfo =
                        new ScopeInfo("RAPID", 
                                      string.Format(
                                          "{0}{1}",
                                          DclBase.ControllerUrl,
                                          _taskUrl),
                                      ScopeInfo.ScopeInfoType.TASK);
                    break;
                }
            }
            UpdateRapidData();
        }

        /// <summary>
        /// Clearing _lastClickedItem and disabling Edit together ensures that Edit cannot open a
        /// row from an earlier load. Layout is suspended while rows are added and resumed after
        /// sorting.
        /// </summary>
        private void _loadRapidDataInstances()
        {
            try
            {
                _tpsListView.Items.Clear();
                _lastClickedItem = string.Empty;
                _miEditvalue.Enabled = false;
                _tpsListView.SuspendLayout();
                string val;
                string array = 
                    _tpsRm.GetString("VIEWRDA_TXT_ARRAY");
                ListViewItem item;
                // Each row stores its data info in Tag, which the activation and Edit handlers
                // read back to select the instance.
                foreach (RapidDataInfo rdInfo in _rdic)
                {
                    item = 
                        new ListViewItem(rdInfo.Name);
                    if (!rdInfo.IsArray)
                    {
                        try
                        {
                            // Only scalar data is read; a read failure of the library's general
                            // exception type shows "N/A" and is traced, so one unreadable instance
                            // does not stop the load.
                            val = 
                                _rdBrowser.ReadCurrentValue(rdInfo);
                            item.SubItems.Add(val);
                        }
                        catch (DRAVEVIO.Robotics.GeneralException ex)
                        {
                            item.SubItems.Add("N/A");
                            ExceptionHelp.TraceHandledSystemExceptions(
                                this,
                                "_loadRapidDataInstances",
                                ex);
                        }
                    }
                    else
                    {
                        // Array data shows a localized placeholder instead of a value; its
                        // elements are shown through the array picker.
                        item.SubItems.Add(array);
                    }
                    item.SubItems.Add(rdInfo.ModuleName);
                    item.Tag = rdInfo;
                    _tpsListView.Items.Add(item);
                }
                _tpsListView.Sort();
                _tpsListView.ResumeLayout();
                _tpsListView.Invalidate();
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                // Library exceptions are rethrown through the helper, and any other exception is
                // wrapped, so callers see the failure in both cases.
                ExceptionHelp.ReThrowException(this,
                    "_loadRapidDataInstances", ex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this,
                    "_loadRapidDataInstances", ex);
            }
        }

        /// <summary>
        /// Column index 1 is the value column, since sub-item 0 holds the name.
        /// </summary>
        public void UpdateSelectedInstance(
            string newInstanceValue)
        {
            try
            {
                _tpsListView.SelectedItem.SubItems[1].Text =
                    newInstanceValue;
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(
                    this,
                    "UpdateSelectedInstance",
                    ex);
            }
        }

        /// <summary>
        /// Opens the value editor on the element picked in the array picker, passing its indexes so
        /// the editor addresses that element rather than the whole array.
        /// </summary>
        private void _onSelectedArrayElementChanged(
            object sender, EventArgs e)
        {
            try
            {
                if(_ctrlRdEditvalue == null)
                {
                    _createTpsCtrlRapidDataEditValue();
                }
                _ctrlRdEditvalue.Indexes =
                    _ctrlRdArrayElements.SelectedArrayItem.Element;
                _ctrlRdEditvalue.Init(_ctrlRdArrayElements.SelectedArrayItem.RapidDataInfo);
                _ctrlRdEditvalue.ShowMe(this);
                _activeControl = _ctrlRdEditvalue;
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, 
                    "_onSelectedArrayElementChanged",
                    ex);
            }
        }

        /// <summary>
        /// Warns when the controller reports motors on and in error; otherwise warns when the
        /// system runs in automatic mode and is executing. In every other state nothing is shown.
        /// </summary>
        private void CheckState()
        {
            if(_dclController.State == 
               Controller.StateType.MotorsOnAndInError)
            {
                GTPUMessageBox.Show(this,
                    null, 
                    _tpsRm.GetString("COMMON_TXT_INSYSTEMFAILURE"), 
                    _tpsRm.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"),
                    MessageBoxIcon.Warning,
                    null);
            }
            else
            {
                if(_dispenseSystem.GlobalState.OperatingMode == 
                   CtrlOperatingMode.Automatic &&
                   _dispenseSystem.GlobalState.IsExecuting)
                {
                    GTPUMessageBox.Show(this,
                        null, 
                        _tpsRm.GetString("COMMON_TXT_INAUTO"), 
                        _tpsRm.GetString("COMMON_TXT_INAUTOTITLE"),
                        MessageBoxIcon.Warning,
                        MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// The editor is created once and its Closed handler is attached here, so both callers that
        /// create it lazily get the same write-back behaviour.
        /// </summary>
        private void _createTpsCtrlRapidDataEditValue()
        {
            try
            {
                _ctrlRdEditvalue = 
                    new TpsCtrlRapidDataEditValue();
                _ctrlRdEditvalue.Closed +=
                    _onTpsCtrlRapidDataEditValue_Closed;
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(
                    this,
                    "_createTpsCtrlRapidDataEditValue",
                    ex);
            }
        }

        /// <summary>
        /// The IsDisposed guard makes a second call a no-op. Handlers are removed before the child
        /// controls are disposed, so no event reaches this dialog while it is being torn down. Base
        /// disposal runs last, after the controls, browsers and controller owned here have been
        /// released.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            try
            {
                if (!IsDisposed)
                {
                    if(disposing)
                    {
                        SelectedRapidDataInstanceChanged -=
                            _onSelectedDataInstanceChanged;
                        _dispenseSystem.GlobalState.SimulatedChanged -= on_SimulatedChanged;
                        if (_ctrlRdEditvalue != null)
                        {
                            _ctrlRdEditvalue.Closed -=
                                _onTpsCtrlRapidDataEditValue_Closed;
                            _ctrlRdEditvalue.Dispose();
                            _ctrlRdEditvalue = null;
                        }
                        if(_ctrlRdArrayElements != null)
                        {
                            _ctrlRdArrayElements.SelectedArrayItemChanged -= 
                                _onSelectedArrayElementChanged;
                            _ctrlRdArrayElements.Closed -= 
                                _onTpsCtrlRapidDataArrayElements_Closed;
                            _ctrlRdArrayElements.Dispose();
                            _ctrlRdArrayElements = null;
                        }
                        // Disposes each control that InitializeComponent placed on the main panel,
                        // including the list view and the labels.
                        for (int i = 0; i < MainPanel.Controls.Count; i++)
                        {
                            if (MainPanel.Controls[i] != null)
                            {
                                MainPanel.Controls[i].Dispose();
                            }
                        }
                        if (_rdic != null)
                        {
                            _rdic.Clear();
                            _rdic = null;
                        }
                        if (_symbolInfo != null)
                        {
                            _symbolInfo = null;
                        }
                        if (_rdBrowser != null)
                        {
                            _rdBrowser.Dispose();
                            _rdBrowser = null;
                        }
                        if (_scopeBrowser != null)
                        {
                            _scopeBrowser.Dispose();
                            _scopeBrowser = null;
                        }
                        if(_dclController != null)
                        {
                            _dclController.Dispose();
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this,
                    "Dispose", ex);
            }
        }

        #endregion

        #endregion

        #region Member variables

        /// <summary>
        /// Inserted between the task URL and the type name for any type other than the two menu
        /// types.
        /// </summary>
        private const string _baseModuleUrl = "/DPBASE/";
        /// <summary>
        /// Dispensing tasks of the system, read as DispensingTask; index 0 supplies the default
        /// task and the first task menu item.
        /// </summary>
        private ArrayList _dpTasks;
        private TpsCtrlRapidDataArrayElements _ctrlRdArrayElements;
        private TpsCtrlRapidDataEditValue _ctrlRdEditvalue;
        /// <summary>
        /// Tracks which control is on top: this dialog, the array picker or the value editor.
        /// </summary>
        private Control _activeControl;
        private Controller _dclController;
        private RapidDataBrowser _rdBrowser;
        private ScopeBrowser _scopeBrowser;
        private SymbolInfo _symbolInfo;
        private TpsLabel _lblDataType;
        private TpsLabel _lblDataTypeValue;
        private TpsLabel _lblTask;
        private TpsLabel _lblTaskValue;
        private TpsLabel _lblActionText;
        private ListView _tpsListView;
        private ColumnHeader _cmnName;
        private ColumnHeader _cmnValue;
        private ColumnHeader _cmnModule;
        private MainMenu _mainMenu;
        private MenuItem _miEditvalue;
        private MenuItem _miViewDataTypes;
        private MenuItem _miBeadData;
        private MenuItem _miEquipData;
        private MenuItem _miRefresh;
        private MenuItem _miViewTasks;
        private MenuItem _miDpTask1;
        private MenuItem _miDpTask2;
        private MenuItem _miDpTask3;
        private MenuItem _miDpTask4;
        /// <summary>
        /// Text of the row activated last; empty means no row is waiting for a second activation.
        /// </summary>
        private string _lastClickedItem = string.Empty;
        /// <summary>
        /// Instances found by the last search, one list view row each.
        /// </summary>
        private RapidDataInfoCollection _rdic;
        /// <summary>
        /// Task scopes fetched once in the constructor and searched by name whenever the task is
        /// resolved.
        /// </summary>
        private ArrayList _tasks;
        private string _taskUrl;
        private static string _selectedTask;
        private static string _selectedType;
        private RapidDataInfo _selectedRdInstance;
        private ScopeInfo _scopeInfo;
        /// <summary>
        /// Replaced in the constructor by the result of the load-program grant check.
        /// </summary>
        private bool _isAuthorized = true;
        #endregion
    }
}
