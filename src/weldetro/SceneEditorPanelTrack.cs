using UnityEngine;
using UnityEngine.UI;

using colorpicker;

namespace weldetro
{
    /// <summary>
    /// Track panel with no behaviour of its own; type and name come from the base fields.
    /// </summary>
    public class SceneEditorPanelTrack : SceneEditorPanel
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
} // namespace weldetro
