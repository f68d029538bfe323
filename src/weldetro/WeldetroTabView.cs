using UnityEngine;

using MaterialUI;
using UnityEngine.UI;

using rt = RobinTheilade.RuntimeTreeCollision;
using my = RobinTheilade.MyTools;

using WeldetroData;

namespace weldetro
{
    /// <summary>
    /// Adds nothing to TabView.
    /// </summary>
    public class WeldetroTabView : TabView
    {
    }

}// namespace weldetro
