/*
 * Event data for a controller state change: a name, the controller's unique id (stored as
 * controllerId) and its Rewired ControllerType, all of which stay settable after construction.
 */
using System;
using Rewired;

namespace weldetro
{
    public sealed class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(string name, int uniqueId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = uniqueId;
            this.controllerType = controllerType;
        }
        public string name { get; set; }
        public int controllerId { get; set; }
        public ControllerType controllerType { get; set; }
    }
}
