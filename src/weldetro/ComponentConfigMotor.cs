/*
 * Configuration panel that uses the base ComponentConfigPanel behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigMotor : ComponentConfigPanel
    {
    }
}
