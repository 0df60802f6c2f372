/*
 * Sets the shared static type and task selections on DispenseViewData, then builds a
 * DispenseViewData from them and exposes it until Dispose releases it.
 */
using System;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
    public class DataShortcut : IDisposable
    {
        public DataShortcut(DispenseSystem dpSys, TpsResourceManager tpsRM, string selectedType, string selectedTask)
        {
            // Type strings other than these two leave the earlier static SelectedType unchanged.
            if (selectedType == "beaddata")
            {
                DispenseViewData.SelectedType = "beaddata";
            }
            else if (selectedType == "equipdata")
            {
                DispenseViewData.SelectedType = "equipdata";
            }
            DispenseViewData.SelectedTask = selectedTask;
            _dpViewData = new DispenseViewData(dpSys, tpsRM);
        }
        public DispenseViewData DataView
        {
            get { return _dpViewData; }
        }
        public void Dispose()
        {
            if (_dpViewData != null)
            {
                _dpViewData.Dispose();
                // Clearing the field makes a second Dispose do nothing, and DataView then returns
                // null.
                _dpViewData = null;
            }
        }
        private DispenseViewData _dpViewData;
    }
}
