/*
 * Water panel that uses the same colour-picking flow as the lighting panel. A picked colour
 * updates the sample image, closes the picker and the UIManager dialog, and is sent on through
 * SceneEditorManager.SetLightColour. A cancel only closes both views.
 */
using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;
using colorpicker;

namespace weldetro
{
    public class SceneEditorPanelWater : SceneEditorPanel
    {
        // Use this for initialization
        void Start()
        {
            // The listener is added once, in Start; each click fetches vc3ColorPicker from
            // PickerGameObject and passes one callback for a picked colour and one for a cancel.
            m_Button.onClick.AddListener(delegate ()
            {
                vc3ColorPicker Picker = PickerGameObject.GetComponent<vc3ColorPicker>();
                Picker.PickColor(new vc3ColorPicker.OnPickedColourDelegate(delegate (Color col)
                {
                    Picker.HidePicker();
                    m_ColourImage.color = col;
                    HidePickerDialog();
                    SetLightColour(col);
                }), new vc3ColorPicker.OnCancelPickerDelegate(delegate ()
                {
                    Picker.HidePicker();
                    HidePickerDialog();
                }));
            });
        }

        // Update is called once per frame
        void Update()
        {

        }

        #region Private Methods
        [Button]
        public void OnClickCreate()
        {
        }

        [Button]
        public void OnClickDestroy()
        {
        }

        /// <summary>
        /// Shows the UIManager's shared colour dialog, which both picker callbacks hide again
        /// through HidePickerDialog.
        /// </summary>
        public void OnClickColorPicker()
        {
            UIManager ui = UIManager.instance;
            if (ui)
            {
                ui.colourPicker.dialog.Show();
            }
        }

        private void HidePickerDialog()
        {
            UIManager ui = UIManager.instance;
            if (ui)
            {
                ui.colourPicker.dialog.Hide();
            }
        }

        /// <summary>
        /// Sends the colour through the manager's SetLightColour; with no manager instance this
        /// does nothing.
        /// </summary>
        private void SetLightColour(Color col)
        {
            SceneEditorManager em = SceneEditorManager.instance;
            if (em)
            {
                em.SetLightColour(col);
            }
        }
        #endregion

        public GameObject PickerGameObject;
        public GameObject ColorSample;

        public Button m_Button;
        public Image m_ColourImage;
    }
} // namespace weldetro
