namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// A controller task that runs the dispense process.
    /// </summary>
    public class DispensingTask
    {
        public DispensingTask(string taskName)
        {
            _taskName = taskName;
        }

        public string TaskName
        {
            get { return _taskName; }
        }

        private string _taskName;
    }
}
