/*
 * Wraps one Controller and reads its simulated flag, operating mode and execution state on each
 * property get, with no caching. The controller's SimulatedChanged is passed on as this object's
 * own event.
 */
using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.AddinSupport;

namespace DRAVEVIO.Robotics.Processes.SystemResources
{
    /// <summary>
    /// The controller state that the dispense views follow.
    /// </summary>
    public class GlobalState
    {
        #region Constructors
        public GlobalState()
        {
            _controller = new Controller();
            // The subscription is made once here, so forwarding holds for the whole life of this
            // object.
            _controller.SimulatedChanged += _onSimulatedChanged;
        }
        #endregion

        #region Properties
        public event EventHandler SimulatedChanged;

        /// <summary>
        /// True while the controller is simulated: the process runs dry.
        /// </summary>
        public bool IsDry
        {
            get { return _controller.Simulated; }
        }

        public CtrlOperatingMode OperatingMode
        {
            get { return _controller.OperatingMode; }
        }

        public bool IsExecuting
        {
            get { return _controller.IsExecuting; }
        }
        #endregion

        /// <summary>
        /// Listeners receive this GlobalState as the sender instead of the Controller; when nobody
        /// is subscribed, the event is skipped.
        /// </summary>
        private void _onSimulatedChanged(object sender, EventArgs e)
        {
            if (SimulatedChanged != null)
            {
                SimulatedChanged(this, e);
            }
        }

        #region Member variables
        private Controller _controller;
        #endregion
    }
}
