/*
 * Declares two ModelComponent subclasses, TruckCab and TruckTray, each with an empty constructor.
 */
using UnityEngine;

namespace weldetro
{
    public class TruckCab : ModelComponent
    {
        public TruckCab()
        {

        }
    }

    public class TruckTray : ModelComponent
    {
        public TruckTray()
        {

        }
    }
}
