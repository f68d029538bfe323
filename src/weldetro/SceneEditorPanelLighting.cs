/*
 * Lighting panel for choosing a light colour. Start wires the button to a colour picker. A picked
 * colour updates the sample image, closes both picker views and is passed to
 * SceneEditorManager.SetLightColour. A cancel only closes the views.
 */
using UnityEngine;
using UnityEngine.UI;

using colorpicker;

namespace weldetro
{
    public class SceneEditorPanelLighting : SceneEditorPanel
    {
        #region Overrides
        // Use this for initialization
        void Start()
        {
            // The picker component is looked up on every click, so PickerGameObject may be swapped
            // at runtime; both callbacks hide the picker itself and the UIManager's colour dialog.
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

        #endregion

        #region GUI Behaviour
        /// <summary>
        /// Opens the shared colour-picker dialog; with no UIManager, nothing happens.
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
            if(ui)
            {
                ui.colourPicker.dialog.Hide();
            }
        }

        /// <summary>
        /// With no SceneEditorManager instance, the chosen colour is shown on the sample image but
        /// applied nowhere.
        /// </summary>
        private void SetLightColour(Color col)
        {
            SceneEditorManager em = SceneEditorManager.instance;
            if(em)
            {
                em.SetLightColour(col);
            }
        }
        #endregion

        #region Public Fields
        public GameObject PickerGameObject;
        public GameObject ColorSample;

        public Button m_Button;
        public Image m_ColourImage;
        #endregion
    }
} // namespace weldetro
