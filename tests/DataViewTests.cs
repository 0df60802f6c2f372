/*
 * xUnit tests that drive the dispense data view against the ControllerModel sample controller.
 * Each test opens a DataShortcut and shows its view inside a visible host form, then acts the way
 * a user would: it clicks menu items, activates list rows and types into editors. It then compares
 * the list rows, labels, menu check marks or model values with the expected ones. The helpers find
 * controls by searching the control tree, and they find menu items by their resource text. Tests
 * run one at a time because they share static ControllerModel state and Application.OpenForms.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid.Logical;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Processes.Dispense.Tests
{
    /// <summary>
    /// Each test opens the data view through DataShortcut in a host window, on the sample system.
    /// </summary>
    public class DataViewTests : IDisposable
    {
        /// <summary>
        /// These are resource keys. Command turns them into the captions of the top-level menu
        /// items.
        /// </summary>
        private const string DataTypes = "OPTGLD_DATA_CMD_DATATYPES";
        private const string Task = "OPTGLD_COMMON_TXT_TASK";
        /// <summary>
        /// The tests use the same string table the product uses, so expected captions and messages
        /// come from GetString instead of literals.
        /// </summary>
        private readonly TpsResourceManager _rm = new TpsResourceManager(
            "DRAVEVIO.Robotics.Processes.Dispense.Strings", typeof(DataShortcut).Assembly);
        /// <summary>
        /// The host is never disposed by name; Dispose reaches it through Application.OpenForms
        /// because it is shown.
        /// </summary>
        private readonly Form _host = new Form();
        /// <summary>
        /// Holds the most recently opened shortcut only; Open overwrites it, and Dispose disposes
        /// just this one.
        /// </summary>
        private DataShortcut _shortcut;

        public DataViewTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test, before
            // any view is created.
            ControllerModel.Load();
            _host.ClientSize = new Size(640, 480);
            // Shown so that the view can be laid out inside it and so the host appears in
            // Application.OpenForms.
            _host.Show();
        }

        public void Dispose()
        {
            if (_shortcut != null)
            {
                _shortcut.Dispose();
            }
            // Copied with ToArray first, because disposing a form removes it from OpenForms while
            // the loop is still walking it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.Dispose();
            }
        }

        #region The view
        [Fact]
        public void OpensOnTypeAndTaskWithTheInstancesOfEveryModuleSortedByName()
        {
            // The task is null here, yet the test expects T_ROB1 to be the checked task.
            DispenseViewData view = Open("beaddata", null);
            Assert.Equal("Dispense - Data", view.Text);
            Assert.Contains("beaddata", Labels(view));
            Assert.Contains("T_ROB1", Labels(view));
            Assert.True(Choice(view, DataTypes, "beaddata").Checked);
            Assert.False(Choice(view, DataTypes, "equipdata").Checked);
            Assert.True(Choice(view, Task, "T_ROB1").Checked);
            // Rows are name, value and module. Rows from DPUSER and DPBASE are merged and sorted
            // by name, arrays show "<Array>", and bead_end shows "N/A".
            Assert.Equal(new[]
            {
                "bead_corner | <Array> | DPUSER",
                "bead_end | N/A | DPUSER",
                "bead_main | [20,0,\"gun1\"] | DPUSER",
                "bead_start | [12,0.2,\"gun1\"] | DPBASE"
            }, Rows(List(view)));
        }

        [Fact]
        public void DataTypesMenuReloadsForTheOtherTypeOnly()
        {
            DispenseViewData view = Open("beaddata", "T_ROB1");
            Choice(view, DataTypes, "equipdata").PerformClick();
            Assert.Equal(new[] { "gun1 | [4.5,TRUE] | DPBASE", "gun2 | [3,FALSE] | DPUSER" }, Rows(List(view)));
            Assert.Contains("equipdata", Labels(view));
            Assert.True(Choice(view, DataTypes, "equipdata").Checked);
            Assert.False(Choice(view, DataTypes, "beaddata").Checked);
            // One activation selects gun1. Choosing the type that is already checked must keep
            // that selection, which is why Edit stays enabled.
            Activate(List(view), "gun1");
            Choice(view, DataTypes, "equipdata").PerformClick();
            Assert.True(Command(view, "OPTGLD_DATA_CMD_EDIT").Enabled);
        }

        [Fact]
        public void TaskMenuListsTheDispensingTasksAndReloadsForTheChosenOne()
        {
            DispenseViewData view = Open("beaddata", "T_ROB1");
            // T_MAIN exists on the controller (see the ScopeBrowser test) but is absent here, so
            // the menu lists only some of the tasks.
            Assert.Equal(new[] { "T_ROB1", "T_ROB2" }, Command(view, Task).MenuItems.Select(i => i.Text));
            Choice(view, Task, "T_ROB2").PerformClick();
            Assert.Equal(new[] { "bead_a | [9,0,\"valve\"] | Glue", "bead_b | [15,0.3,\"valve\"] | DPBASE" },
                Rows(List(view)));
            Assert.Contains("T_ROB2", Labels(view));
            Assert.True(Choice(view, Task, "T_ROB2").Checked);
            Assert.False(Choice(view, Task, "T_ROB1").Checked);
        }

        [Fact]
        public void RefreshReadsTheValuesAgain()
        {
            DispenseViewData view = Open("beaddata", "T_ROB1");
            // Changes the model behind the view's back; the row shows 25 only after Refresh reads
            // the values again.
            Data("T_ROB1", "bead_main").Value = "[25,0,\"gun1\"]";
            Command(view, "OPTGLD_DATA_CMD_REFRESH").PerformClick();
            Assert.Contains("bead_main | [25,0,\"gun1\"] | DPUSER", Rows(List(view)));
        }

        [Fact]
        public void TwoActivationsOpenTheValueEditorAndOkWritesTheNewValue()
        {
            DispenseViewData view = Open("beaddata", "T_ROB1");
            // The first activation only selects the row and enables Edit; no editor is open yet.
            Activate(List(view), "bead_main");
            Assert.True(Command(view, "OPTGLD_DATA_CMD_EDIT").Enabled);
            Assert.Null(Find<TpsCtrlRapidDataEditValue>(view));
            // The second activation on the same row opens the editor, prefilled with the current
            // value.
            Activate(List(view), "bead_main");
            TpsCtrlRapidDataEditValue editor = Find<TpsCtrlRapidDataEditValue>(view);
            TextBox value = Find<TextBox>(editor);
            Assert.Equal("[20,0,\"gun1\"]", value.Text);
            value.Text = "[30,0,\"gun1\"]";
            Command(editor, "OK").PerformClick();
            // OK detaches the editor from the view and writes the value to both the list row and
            // the model.
            Assert.Null(editor.Parent);
            Assert.Contains("bead_main | [30,0,\"gun1\"] | DPUSER", Rows(List(view)));
            Assert.Equal("[30,0,\"gun1\"]", Data("T_ROB1", "bead_main").Value);
        }

        [Fact]
        public void AnArrayElementIsEditedFromTheElementList()
        {
            DispenseViewData view = Open("beaddata", "T_ROB1");
            // The two activations open the element list for an array, not a value editor.
            Activate(List(view), "bead_corner");
            Activate(List(view), "bead_corner");
            ListView elements = Find<ListView>(Find<TpsCtrlRapidDataArrayElements>(view));
            Assert.Equal(new[]
            {
                "bead_corner{1} | [8,0.1,\"gun1\"]",
                "bead_corner{2} | [10,0.1,\"gun1\"]",
                "bead_corner{3} | [12,0.1,\"gun1\"]"
            }, Rows(elements));
            Activate(elements, "bead_corner{2}");
            TpsCtrlRapidDataEditValue editor = Find<TpsCtrlRapidDataEditValue>(view);
            TextBox value = Find<TextBox>(editor);
            Assert.Equal("[10,0.1,\"gun1\"]", value.Text);
            value.Text = "[11,0.1,\"gun1\"]";
            Command(editor, "OK").PerformClick();
            // Index 1 holds element {2}; the element rows are numbered from 1.
            Assert.Equal("bead_corner{2} | [11,0.1,\"gun1\"]", Rows(elements)[1]);
            // The edit to one element is written back as the whole array value: elements 1 and 3
            // are unchanged and only element 2 becomes 11.
            Assert.Equal("[[8,0.1,\"gun1\"],[11,0.1,\"gun1\"],[12,0.1,\"gun1\"]]",
                Data("T_ROB1", "bead_corner").Value);
            TpsCtrlRapidDataArrayElements list = Find<TpsCtrlRapidDataArrayElements>(view);
            Command(list, "Close").PerformClick();
            Activate(List(view), "bead_corner");
            // After Close, a single activation shows the same element-list instance again instead
            // of building a new one.
            Assert.Same(list, Find<TpsCtrlRapidDataArrayElements>(view));
            // Reads the private event field by reflection to check that reopening did not
            // subscribe the selection handler a second time.
            Delegate picked = (Delegate)typeof(TpsCtrlRapidDataArrayElements).GetField("SelectedArrayItemChanged",
                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            Assert.Single(picked.GetInvocationList());
        }

        [Fact]
        public void WithoutTheGrantTheAccessDeniedMessageShowsAndNoEditorOpens()
        {
            // The grant is removed before the view opens.
            ControllerModel.SetGranted(Grant.LoadRapidProgram, false);
            DispenseViewData view = Open("beaddata", "T_ROB1");
            Activate(List(view), "bead_main");
            Activate(List(view), "bead_main");
            Assert.Null(Find<TpsCtrlRapidDataEditValue>(view));
            // The caption of the only open message must match the resource text; TakeMessages also
            // closes it.
            Assert.Equal(new[] { _rm.GetString("VIEWFPSYS_TXT_UASVIEWLEVEL") }, TakeMessages());
        }

        [Fact]
        public void OpeningAnEditorWarnsInSystemFailureOrInAutomaticModeWhileExecuting()
        {
            DispenseViewData view = Open("beaddata", "T_ROB1");
            // The state is changed after the view is open.
            ControllerModel.State = Dcl.AddinSupport.Controller.StateType.MotorsOnAndInError;
            Activate(List(view), "bead_main");
            Activate(List(view), "bead_main");
            // The warning is shown, but the editor still opens afterwards.
            Assert.Equal(new[] { _rm.GetString("COMMON_TXT_INSYSTEMFAILURETITLE") }, TakeMessages());
            TpsCtrlRapidDataEditValue editor = Find<TpsCtrlRapidDataEditValue>(view);
            Command(editor, "Cancel").PerformClick();
            ControllerModel.State = Dcl.AddinSupport.Controller.StateType.MotorsOn;
            ControllerModel.OperatingMode = CtrlOperatingMode.Automatic;
            ControllerModel.IsExecuting = true;
            // The same check applies when the editor is opened through the Edit command. Here the
            // mode is automatic and a program is executing.
            Command(view, "OPTGLD_DATA_CMD_EDIT").PerformClick();
            Assert.Equal(new[] { _rm.GetString("COMMON_TXT_INAUTOTITLE") }, TakeMessages());
            // The editor found after Cancel and the Edit command is the same instance as before.
            Assert.Same(editor, Find<TpsCtrlRapidDataEditValue>(view));
        }

        [Fact]
        public void TheDryModePictureFollowsTheSimulatedState()
        {
            // Set before opening, so the picture starts out visible.
            ControllerModel.Simulated = true;
            DispenseViewData view = Open("beaddata", "T_ROB1");
            PictureBox picture = Find<PictureBox>(view.MainPanel);
            Assert.True(picture.Visible);
            // The picture changes when the model changes, with no refresh; the view must be
            // listening for this.
            ControllerModel.Simulated = false;
            Assert.False(picture.Visible);
            ControllerModel.Simulated = true;
            Assert.True(picture.Visible);
        }

        [Fact]
        public void CloseEndsTheViewAndTheNextOpensOnTheLastTaskAndType()
        {
            // Reads the private static counter before opening, so the test can check that the view
            // and shortcut give back every connection they take.
            FieldInfo refCnt = typeof(ScopeBrowser).GetField("_refCnt", BindingFlags.NonPublic | BindingFlags.Static);
            object connections = refCnt.GetValue(null);
            DispenseViewData view = Open("beaddata", "T_ROB1");
            bool closed = false;
            view.Closed += delegate { closed = true; };
            Choice(view, Task, "T_ROB2").PerformClick();
            Choice(view, DataTypes, "equipdata").PerformClick();
            // Close fires Closed and detaches the view, but it does not dispose the view; disposal
            // waits for the shortcut.
            Command(view, "OPTGLD_COMMON_TXT_CLOSE").PerformClick();
            Assert.True(closed);
            Assert.Null(view.Parent);
            _shortcut.Dispose();
            Assert.True(view.IsDisposed);
            Assert.Null(_shortcut.DataView);
            // With the shortcut disposed, the counter must be back at its value from before the
            // view opened.
            Assert.Equal(connections, refCnt.GetValue(null));
            // SelectedTask keeps T_ROB2 from the closed view, so "num" is listed for T_ROB2, whose
            // one num value lives in module Glue.
            view = Open("num", DispenseViewData.SelectedTask);
            Assert.Equal(new[] { "valve | [2.5,TRUE] | Glue" }, Rows(List(view)));
        }
        #endregion

        #region Tasks and modules
        [Fact]
        public void ScopeBrowserGivesTaskUrlsAndModulesOfTaskScopesOnly()
        {
            ScopeBrowser browser = new ScopeBrowser();
            ScopeInfo[] tasks = browser.GetTasks().Cast<ScopeInfo>().ToArray();
            Assert.Equal(new[] { "T_MAIN", "T_ROB1", "T_ROB2" }, tasks.Select(t => t.Name));
            // TaskUrl is relative; GetModules needs it prefixed with DclBase.ControllerUrl.
            Assert.Equal("/RAPID/T_ROB1", tasks[1].TaskUrl);
            string taskUrl = DclBase.ControllerUrl + tasks[1].TaskUrl;
            Assert.Equal(new[] { "DPBASE", "DPUSER" }, browser.GetModules(
                new ScopeInfo("RAPID", taskUrl, ScopeInfo.ScopeInfoType.TASK)).Cast<ScopeInfo>().Select(m => m.Name));
            // The same URL with a MODULE scope type gives no modules, so only TASK scopes are
            // expanded.
            Assert.Empty(browser.GetModules(new ScopeInfo("RAPID", taskUrl, ScopeInfo.ScopeInfoType.MODULE)));
            browser.Dispose();
        }

        [Fact]
        public void AnUnknownTaskFailsWithAGeneralException()
        {
            // The constructor itself checks the task name, before any view is shown.
            Assert.Throws<GeneralException>(() => new DataShortcut(new DispenseSystem(), _rm, "beaddata", "T_NONE"));
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Stores the shortcut for Dispose, then shows its view in the host so that the view's
        /// controls are created and laid out.
        /// </summary>
        private DispenseViewData Open(string type, string task)
        {
            _shortcut = new DataShortcut(new DispenseSystem(), _rm, type, task);
            _shortcut.DataView.ShowMe(_host);
            return _shortcut.DataView;
        }

        /// <summary>
        /// Depth-first search that checks each child, then that child's descendants, before moving
        /// to the next sibling. It returns the first match, or null if there is none.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static ListView List(DispenseViewData view)
        {
            // The product ListView type is aliased at the top, so this finds that type, not a
            // plain WinForms ListView.
            return Find<ListView>(view.MainPanel);
        }

        private static string[] Labels(DispenseViewData view)
        {
            // Looks only at the direct children of the main panel, not at labels nested further
            // down.
            return view.MainPanel.Controls.OfType<TpsLabel>().Select(l => l.Text).ToArray();
        }

        private static string[] Rows(ListView list)
        {
            // Joins the text of each item's subitems with " | ". The first subitem is the item
            // text, so every row starts with the name.
            return list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => string.Join(" | ",
                i.SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        private static void Activate(ListView list, string name)
        {
            // Matches on the item text (the name column). First throws if no row has that name,
            // which makes the test fail.
            list.Items.Cast<System.Windows.Forms.ListViewItem>().First(i => i.Text == name).Selected = true;
            // Calls the protected OnItemActivate by reflection to raise ItemActivate, the same way
            // a double-click on the selected row would.
            typeof(System.Windows.Forms.ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { EventArgs.Empty });
        }

        private MenuItem Command(TpsForm form, string keyOrText)
        {
            // Falls back to the literal text when the key has no resource string, which is how
            // "OK", "Cancel" and "Close" are found.
            string text = _rm.GetString(keyOrText) ?? keyOrText;
            return form.Menu.MenuItems.First(i => i.Text == text);
        }

        private MenuItem Choice(TpsForm form, string key, string text)
        {
            // Looks one level down, inside the menu item found by the key.
            return Command(form, key).MenuItems.First(i => i.Text == text);
        }

        private static RapidDataInfo Data(string task, string name)
        {
            // Takes the first task with the name, then searches all of its modules' data in module
            // order for the first match.
            return ControllerModel.Tasks.First(t => t.Name == task).Modules.SelectMany(m => m.Data).First(d => d.Name == name);
        }

        /// <summary>
        /// Gets the captions of the open message windows and closes them.
        /// </summary>
        private string[] TakeMessages()
        {
            // Every open form except the host is counted as a message window.
            Form[] messages = Application.OpenForms.Cast<Form>().Where(f => f != _host).ToArray();
            foreach (Form message in messages)
            {
                message.Dispose();
            }
            // The captions are read after Dispose; disposing a form does not clear its Text.
            return messages.Select(m => m.Text).ToArray();
        }
        #endregion
    }
}
