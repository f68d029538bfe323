/*
 * Groups model component configurations by kind. There are three single slots (gearbox, canopy,
 * bodyshell) and one list for each kind that can repeat, such as rotors, motors, wheels or
 * weapons. Every list starts empty rather than null, so callers can add to it at once. Clear
 * empties only the lists from props through suspensionDamping. Brakes, the three suspension lists,
 * tires, rims, wheels, escs and weapons keep their entries, and the three single slots are left as
 * they are.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using weldetro.json;

namespace weldetro
{
    /// <summary>
    /// Marked Serializable so Unity saves the public fields and lists when the class is embedded in
    /// another serialized object.
    /// </summary>
    [Serializable]
    public class ComponentsByType
    {
        /// <summary>
        /// Single-part slots stay null until assigned, and Clear does not reset them.
        /// </summary>
        public ModelComponentConfig gearbox = null;
        public ModelComponentConfig canopy = null;
        public ModelComponentConfig bodyshell = null;
        
        /// <summary>
        /// Each list is created with the object, so Add and Clear never meet a null list unless a
        /// caller assigns one.
        /// </summary>
        public List<ModelComponentConfig> props = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> rotors = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> gears = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> steeringParts = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> constraints = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> rigidbodies = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> batteries = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> motors = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> engines = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> differentials = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> suspensionSprings = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> suspensionDamping = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> brakes = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> suspensionRear = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> suspensionFront = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> suspension = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> tires = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> rims = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> wheels = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> escs = new List<ModelComponentConfig>();
        public List<ModelComponentConfig> weapons = new List<ModelComponentConfig>();
        
        /// <summary>
        /// Only the lists named below are emptied, so anything stored in the other lists remains
        /// after a call.
        /// </summary>
        public void Clear()
        {
            //All lists of components that can have lists of properties:
            props.Clear();
            rotors.Clear();
            gears.Clear();
            steeringParts.Clear();
            constraints.Clear();
            rigidbodies.Clear();
            batteries.Clear();
            motors.Clear();
            engines.Clear();
            differentials.Clear();
            suspensionSprings.Clear();
            suspensionDamping.Clear();
        }
    }
}
