namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// A task or a module of the controller's program, as ScopeBrowser lists them.
    /// </summary>
    public class ScopeInfo
    {
        public enum ScopeInfoType
        {
            TASK,
            MODULE
        }

        #region Constructors
        public ScopeInfo(string name, string url, ScopeInfoType type)
        {
            _name = name;
            _url = url;
            _type = type;
        }
        #endregion

        #region Properties
        public string Name
        {
            get { return _name; }
        }

        public string Url
        {
            get { return _url; }
        }

        public ScopeInfoType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The task's path from the controller, e.g. /RAPID/T_ROB1 for a task scope.
        /// </summary>
        public string TaskUrl
        {
            get { return "/" + _url; }
        }
        #endregion

        #region Member variables
        private string _name;
        private string _url;
        private ScopeInfoType _type;
        #endregion
    }
}
