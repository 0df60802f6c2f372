using System;
using System.Collections;
using DRAVEVIO.Robotics.Processes.SystemResources;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// The dispense process of the controller: its dispensing tasks and the controller state.
    /// </summary>
    public class DispenseSystem
    {
        #region Constructors
        public DispenseSystem()
        {
            try
            {
                _globalState = new GlobalState();
                _dispensingTasks = new ArrayList();
                ScopeBrowser scopeBrowser = new ScopeBrowser();
                // A task dispenses when the beaddata record is defined in it.
                foreach (ScopeInfo task in scopeBrowser.GetTasks())
                {
                    if (SymbolSearch.FindDataTypeDefinition(task.Name, "beaddata",
                        Controllers.RapidDomain.SymbolSearchMethod.Simple) != null)
                    {
                        _dispensingTasks.Add(new DispensingTask(task.Name));
                    }
                }
                scopeBrowser.Dispose();
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "DispenseSystem", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DispenseSystem", e);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The DispensingTask items, in the controller's order of tasks.
        /// </summary>
        public ArrayList DispensingTasks
        {
            get { return _dispensingTasks; }
        }

        public GlobalState GlobalState
        {
            get { return _globalState; }
        }
        #endregion

        #region Member variables
        private ArrayList _dispensingTasks;
        private GlobalState _globalState;
        #endregion
    }
}
