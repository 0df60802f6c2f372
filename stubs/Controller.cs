// Stand-in for the robot controller: one shared model of its RAPID program, read from module files,
// and of its state, with plain static setters for tests and for whoever plays the controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Rapid.Logical;

namespace DRAVEVIO.Robotics.Dcl
{
    public enum CtrlOperatingMode
    {
        Automatic,
        Manual
    }

    public static class DclBase
    {
        public const string ControllerUrl = "/Controller";
    }

    /// <summary>
    /// The controller's program and state. The program is read from the folder named by DCL_SYSTEM,
    /// else from the folder controller beside this assembly: one subfolder a task, *.mod files in it.
    /// </summary>
    public static class ControllerModel
    {
        #region Member Variables
        private static readonly Regex _modulePattern =
            new Regex(@"\bMODULE\s+(\w+)(.*?)\bENDMODULE\b", RegexOptions.Singleline);
        private static readonly Regex _recordPattern =
            new Regex(@"\bRECORD\s+(\w+).*?\bENDRECORD\b", RegexOptions.Singleline);
        private static readonly Regex _declarationPattern = new Regex(
            @"^\s*(?:(?:LOCAL|TASK)\s+)?(?:PERS|VAR|CONST)\s+(\w+)\s+(\w+)(\{\s*\d+\s*\})?\s*(?::=(.*?))?;",
            RegexOptions.Singleline | RegexOptions.Multiline);
        private static HashSet<Grant> _deniedGrants;
        private static bool _simulated;
        #endregion

        static ControllerModel()
        {
            Load();
        }

        public static event EventHandler SimulatedChanged;

        public static List<TaskInfo> Tasks { get; private set; }
        public static CtrlOperatingMode OperatingMode { get; set; }
        public static AddinSupport.Controller.StateType State { get; set; }
        public static bool IsExecuting { get; set; }

        public static bool Simulated
        {
            get { return _simulated; }
            set
            {
                if (_simulated != value)
                {
                    _simulated = value;
                    if (SimulatedChanged != null)
                    {
                        SimulatedChanged(null, EventArgs.Empty);
                    }
                }
            }
        }

        public static bool IsGranted(Grant grant)
        {
            return !_deniedGrants.Contains(grant);
        }

        public static void SetGranted(Grant grant, bool given)
        {
            if (given)
            {
                _deniedGrants.Remove(grant);
            }
            else
            {
                _deniedGrants.Add(grant);
            }
        }

        /// <summary>
        /// Reads the program again and sets the state to its defaults: manual mode, motors on, not
        /// executing, not simulated, every grant given.
        /// </summary>
        public static void Load()
        {
            string folder = Environment.GetEnvironmentVariable("DCL_SYSTEM");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetDirectoryName(
                    new Uri(typeof(ControllerModel).Assembly.CodeBase).LocalPath), "controller");
            }
            Tasks = new List<TaskInfo>();
            foreach (string taskFolder in Directory.GetDirectories(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                TaskInfo task = new TaskInfo(Path.GetFileName(taskFolder));
                foreach (string file in Directory.GetFiles(taskFolder, "*.mod").OrderBy(f => f, StringComparer.Ordinal))
                {
                    foreach (Match module in _modulePattern.Matches(File.ReadAllText(file)))
                    {
                        task.Modules.Add(ReadModule(task, module.Groups[1].Value, module.Groups[2].Value));
                    }
                }
                Tasks.Add(task);
            }
            OperatingMode = CtrlOperatingMode.Manual;
            State = AddinSupport.Controller.StateType.MotorsOn;
            IsExecuting = false;
            _simulated = false;
            _deniedGrants = new HashSet<Grant>();
        }

        private static RapidModule ReadModule(TaskInfo task, string name, string body)
        {
            RapidModule module = new RapidModule(name, task.Url + "/" + name);
            foreach (Match record in _recordPattern.Matches(body))
            {
                module.Records.Add(record.Groups[1].Value);
            }
            foreach (Match data in _declarationPattern.Matches(_recordPattern.Replace(body, "")))
            {
                module.Data.Add(new RapidDataInfo(data.Groups[2].Value, data.Groups[1].Value, name,
                    data.Groups[3].Success, data.Groups[4].Success ? data.Groups[4].Value.Trim() : null));
            }
            return module;
        }
    }

    public class RapidModule
    {
        public RapidModule(string name, string url)
        {
            Name = name;
            Url = url;
            Records = new List<string>();
            Data = new List<RapidDataInfo>();
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public List<string> Records { get; private set; }
        public List<RapidDataInfo> Data { get; private set; }
    }
}

namespace DRAVEVIO.Robotics.Dcl.AddinSupport
{
    /// <summary>
    /// The controller's state, read from the shared model.
    /// </summary>
    public class Controller : IDisposable
    {
        public enum StateType
        {
            MotorsOn,
            MotorsOnAndInError
        }

        public Controller()
        {
            ControllerModel.SimulatedChanged += _onModelSimulatedChanged;
        }

        public event EventHandler SimulatedChanged;

        public StateType State
        {
            get { return ControllerModel.State; }
        }

        public CtrlOperatingMode OperatingMode
        {
            get { return ControllerModel.OperatingMode; }
        }

        public bool IsExecuting
        {
            get { return ControllerModel.IsExecuting; }
        }

        public bool Simulated
        {
            get { return ControllerModel.Simulated; }
        }

        public void Dispose()
        {
            ControllerModel.SimulatedChanged -= _onModelSimulatedChanged;
        }

        private void _onModelSimulatedChanged(object sender, EventArgs e)
        {
            if (SimulatedChanged != null)
            {
                SimulatedChanged(this, e);
            }
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers
{
    public enum Grant
    {
        LoadRapidProgram
    }

    public class Controller : IDisposable
    {
        public AuthorizationSystem AuthorizationSystem
        {
            get { return new AuthorizationSystem(); }
        }

        public void Dispose()
        {
        }
    }

    public class AuthorizationSystem
    {
        public bool CheckDemandGrant(Grant grant)
        {
            return ControllerModel.IsGranted(grant);
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public enum SymbolSearchMethod
    {
        Simple
    }
}
