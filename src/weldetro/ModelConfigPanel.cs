/*
 * Specialises ComponentConfigPanel without adding or overriding any members.
 */
using UnityEngine;

namespace weldetro
{
    public class ModelConfigPanel : ComponentConfigPanel
    { }
}
