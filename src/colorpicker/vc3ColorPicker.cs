/*
 * Runs an interactive colour picker panel: a one-dimensional slider for the primary channel, a
 * two-dimensional field for the other two channels of the same RGB or HSV space, an alpha strip,
 * and typed fields for RGB, HSV, alpha and hex. Pointer handlers turn knob positions into
 * normalised values and call UpdateColour, which rebuilds the colour, feeds the shaders and
 * rewrites every text field. Typed edits and PickColor go the other way through SetAxisFromColour,
 * which places the knobs from a colour and then calls UpdateColour. The colour on the
 * CurrentColour image is the shared state that edits read and OK returns. Start must run once to
 * wire up the buttons and fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

using GlobalTypes;
using UnityEngine.EventSystems;

namespace colorpicker {
    public class vc3ColorPicker : MonoBehaviour {

        [Header("Settings")]
        public Color DefaultColor;
        /// <summary>
        /// Channel the slider controls; the field shows the other two channels of the same space,
        /// RGB or HSV. Change it through SetPrimaryAxis so the shaders and knobs follow.
        /// </summary>
        public Axis PrimaryAxis;
        /// <summary>
        /// Scale of the typed fields: ZeroToOne shows four decimals, ZeroTo255 shows floored whole
        /// numbers.
        /// </summary>
        public ScaleMode Mode;
        public bool StartVisible = false;
        /// <summary>
        /// Also decides whether the hex field includes alpha.
        /// </summary>
        public bool ShowAlpha;
        public bool ShowHex = false;
        /// <summary>
        /// Shows the button that toggles Mode; the extended panel is hidden only when this,
        /// ShowAlpha and ShowHex are all false.
        /// </summary>
        public bool ShowRange = false;

        [Header("References")]
        public GameObject Axis1;
        public GameObject Axis1Knob;
        public GameObject Axis2;
        public GameObject Axis2Knob;
        public GameObject Axis3;
        public GameObject Axis3Knob;
        public GameObject Axis3Container;
        public GameObject CurrentColour;
        public GameObject InputRed;
        public GameObject InputGreen;
        public GameObject InputBlue;
        public GameObject InputHue;
        public GameObject InputSaturation;
        public GameObject InputValue;
        public GameObject InputHex;
        public GameObject InputHexContainer;
        public GameObject InputAlpha;
        public GameObject InputAlphaContainer;
        public GameObject ModeText;
        public GameObject ModeButton;
        public GameObject OkButton;
        public GameObject CancelButton;
        public GameObject ExtendedPanel;

        /// <summary>
        /// Normalised positions of the knobs, each in 0..1. axis1val1 is the slider,
        /// axis2val1/axis2val2 are the field's x/y and axis3val1 is alpha. Alpha starts at 1 and
        /// is set by Axis3 and by each colour handed to SetAxisFromColour.
        /// </summary>
        private float axis3val1 = 1;
        private float axis1val1;
        private float axis2val1;
        private float axis2val2;
        /// <summary>
        /// Set by PickColor, so a picker opened before its first frame stays open through Start.
        /// </summary>
        private bool picked;

        /// <summary>
        /// Called by the OK button with the colour on CurrentColour; the picker stays open
        /// afterwards unless the handler hides it.
        /// </summary>
        public delegate void OnPickedColourDelegate(Color color);
        public OnPickedColourDelegate OnPickedColour;
        /// <summary>
        /// Called by the Cancel button; like OK, it neither hides the picker nor restores a colour.
        /// </summary>
        public delegate void OnCancelPickerDelegate();
        public OnCancelPickerDelegate OnCancelPicker;

        /// <summary>
        /// Visibility is applied here, so a panel left active in the scene still hides itself on
        /// its first frame when StartVisible is false, unless PickColor has opened it already.
        /// </summary>
        void Start() {
            if (StartVisible || picked) {
                gameObject.SetActive(true);
            } else {
                gameObject.SetActive(false);
            }

            InputAlphaContainer.SetActive((ShowAlpha ? true : false));
            Axis3Container.SetActive((ShowAlpha ? true : false));
            InputHexContainer.SetActive((ShowHex ? true : false));
            ModeButton.SetActive((ShowRange ? true : false));
            // The extended panel is only ever hidden here, never shown again by this method.
            if (!ShowAlpha && !ShowHex && !ShowRange) {
                ExtendedPanel.SetActive(false);
            }

            // SetMode runs before the colour is placed, so the first numeric texts use the chosen
            // scale; UpdateColour runs again once the knobs are set.
            SetMode(this.Mode);

            // CurrentColour must hold DefaultColor before SetPrimaryAxis, which re-reads that
            // image's colour to place the knobs for the new axis.
            CurrentColour.GetComponent<Image>().color = DefaultColor;
            SetPrimaryAxis(PrimaryAxis.ToString());
            SetAxisFromColour(DefaultColor);
            // The delegate and the colour are read only when the button is clicked, so a handler
            // assigned by PickColor before or after Start is the one used.
            OkButton.GetComponent<Button>().onClick.AddListener(() => {
                if (OnPickedColour != null) {
                    OnPickedColour.Invoke(CurrentColour.GetComponent<Image>().color);
                }
            });
            CancelButton.GetComponent<Button>().onClick.AddListener(() => {
                if (OnCancelPicker != null) {
                    OnCancelPicker.Invoke();
                }
            });
            // In 0-255 mode a typed channel is floored before scaling: 200.7 becomes 200, then
            // 200 / 255 ≈ 0.784. In 0-1 mode it is used as typed. Text that does not parse counts
            // as 0.
            InputRed.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                float tmp;
                if (!float.TryParse(InputRed.GetComponent<InputField>().text, out tmp)) { tmp = 0; }
                if (Mode == ScaleMode.ZeroTo255) { tmp = Mathf.Floor(tmp) / 255.0f; }
                var prev = CurrentColour.GetComponent<Image>().color;
                // Only red is replaced. Green, blue and alpha come from the colour on screen.
                var newcol = new Color(tmp, prev.g, prev.b, prev.a);
                // SetAxisFromColour moves the knobs and then rewrites every field, so the typed
                // text comes back in the current display format.
                SetAxisFromColour(newcol);
            });
            InputGreen.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                float tmp;
                if (!float.TryParse(InputGreen.GetComponent<InputField>().text, out tmp)) { tmp = 0; }
                if (Mode == ScaleMode.ZeroTo255) { tmp = Mathf.Floor(tmp) / 255.0f; }
                var prev = CurrentColour.GetComponent<Image>().color;
                var newcol = new Color(prev.r, tmp, prev.b, prev.a);
                SetAxisFromColour(newcol);
            });
            InputBlue.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                float tmp;
                if (!float.TryParse(InputBlue.GetComponent<InputField>().text, out tmp)) { tmp = 0; }
                if (Mode == ScaleMode.ZeroTo255) { tmp = Mathf.Floor(tmp) / 255.0f; }
                var prev = CurrentColour.GetComponent<Image>().color;
                var newcol = new Color(prev.r, prev.g, tmp, prev.a);
                SetAxisFromColour(newcol);
            });

            InputHue.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                float tmp;
                if (!float.TryParse(InputHue.GetComponent<InputField>().text, out tmp)) { tmp = 0; }
                // Hue, saturation and value are also divided by 255 in 0-255 mode, matching how
                // UpdateColourNumericValues shows them: typed 128 becomes about 0.502.
                if (Mode == ScaleMode.ZeroTo255) { tmp = Mathf.Floor(tmp) / 255.0f; }

                float h, s, v;
                var prev = CurrentColour.GetComponent<Image>().color;
                // The other two HSV components and alpha come from the current colour, so only
                // the edited one changes (HSVToRGB gives alpha 1).
                Color.RGBToHSV(prev, out h, out s, out v);
                h = tmp;
                var newcol = Color.HSVToRGB(h, s, v);
                newcol.a = prev.a;

                SetAxisFromColour(newcol);
            });
            InputSaturation.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                float tmp;
                if (!float.TryParse(InputSaturation.GetComponent<InputField>().text, out tmp)) { tmp = 0; }
                if (Mode == ScaleMode.ZeroTo255) { tmp = Mathf.Floor(tmp) / 255.0f; }

                float h, s, v;
                var prev = CurrentColour.GetComponent<Image>().color;
                Color.RGBToHSV(prev, out h, out s, out v);
                s = tmp;
                var newcol = Color.HSVToRGB(h, s, v);
                newcol.a = prev.a;

                SetAxisFromColour(newcol);
            });
            InputValue.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                float tmp;
                if (!float.TryParse(InputValue.GetComponent<InputField>().text, out tmp)) { tmp = 0; }
                if (Mode == ScaleMode.ZeroTo255) { tmp = Mathf.Floor(tmp) / 255.0f; }

                float h, s, v;
                var prev = CurrentColour.GetComponent<Image>().color;
                Color.RGBToHSV(prev, out h, out s, out v);
                v = tmp;
                var newcol = Color.HSVToRGB(h, s, v);
                newcol.a = prev.a;

                SetAxisFromColour(newcol);
            });

            // Expects bare hex digits: six for RGB with alpha 255, or eight with alpha last. Any
            // other length, such as seven characters from a leading '#', leaves the colour
            // unchanged.
            InputHex.GetComponent<InputField>().onEndEdit.AddListener((string call) => {
                var tmp = InputHex.GetComponent<InputField>().text;
                Debug.Log(tmp.Length);
                if (tmp.Length != 6 && tmp.Length != 8) {
                    return;
                }

                var sr = tmp.Substring(0, 2);
                var sg = tmp.Substring(2, 2);
                var sb = tmp.Substring(4, 2);
                var sa = "FF";
                if (tmp.Length == 8) {
                    sa = tmp.Substring(6, 2);
                }

                int r = int.Parse(sr, System.Globalization.NumberStyles.HexNumber);
                int g = int.Parse(sg, System.Globalization.NumberStyles.HexNumber);
                int b = int.Parse(sb, System.Globalization.NumberStyles.HexNumber);
                int a = 255;
                if (tmp.Length == 8) {
                    a = int.Parse(sa, System.Globalization.NumberStyles.HexNumber);
                }
                // Example: "FF8000" gives r 255, g 128, b 0 and a 255, so the colour is (1, about
                // 0.502, 0, 1).
                var col = new Color((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f, (float)a / 255.0f);
                SetAxisFromColour(col);
            });
        }

        void Update() {

        }

        /// <summary>
        /// Maps the pointer's height on the Axis1 slider to axis1val1. The local point is measured
        /// from the rect's pivot, so the 0..height clamp maps bottom to 0 and top to 1 when that
        /// pivot sits at the bottom edge. With a height of 200, a pointer at local y 250 clamps to
        /// 200 and gives 1. Only the knob's y moves. The null camera suits a screen-space overlay
        /// canvas.
        /// </summary>
        public void Axis1PointerMove(BaseEventData evt) {
            PointerEventData ped = evt as PointerEventData;
            Vector2 localPoint;
            var canvas = Axis1.GetComponent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, ped.position, null, out localPoint);
            if (localPoint.y < 0) { localPoint.y = 0; }
            if (localPoint.y > canvas.rect.height) { localPoint.y = canvas.rect.height; }
            axis1val1 = localPoint.y / canvas.rect.height;
            Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector2(Axis1Knob.GetComponent<RectTransform>().localPosition.x, localPoint.y);
            UpdateColour();
        }

        /// <summary>
        /// The same mapping in two dimensions for the field: x over width gives axis2val1 and y
        /// over height gives axis2val2, each clamped to the rect. Layout is forced first so the
        /// rect sizes are current.
        /// </summary>
        public void Axis2PointerMove(BaseEventData evt) {
            Canvas.ForceUpdateCanvases();
            PointerEventData ped = evt as PointerEventData;
            Vector2 localPoint;
            var canvas = Axis2.GetComponent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, ped.position, null, out localPoint);
            if (localPoint.x < 0) { localPoint.x = 0; }
            if (localPoint.y < 0) { localPoint.y = 0; }
            if (localPoint.x > canvas.rect.width) { localPoint.x = canvas.rect.width; }
            if (localPoint.y > canvas.rect.height) { localPoint.y = canvas.rect.height; }
            Vector2 new_val = new Vector2(localPoint.x / canvas.rect.width, localPoint.y / canvas.rect.height);
            axis2val1 = new_val.x;
            axis2val2 = new_val.y;
            Axis2Knob.GetComponent<RectTransform>().localPosition = localPoint;
            UpdateColour();
        }

        /// <summary>
        /// Horizontal version for the alpha strip: x over width gives axis3val1, and only the
        /// knob's x moves.
        /// </summary>
        public void Axis3PointerMove(BaseEventData evt) {
            PointerEventData ped = evt as PointerEventData;
            Vector2 localPoint;
            var canvas = Axis3.GetComponent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, ped.position, null, out localPoint);
            if (localPoint.x < 0) { localPoint.x = 0; }
            if (localPoint.x > canvas.rect.width) { localPoint.x = canvas.rect.width; }
            axis3val1 = localPoint.x / canvas.rect.width;
            Axis3Knob.GetComponent<RectTransform>().localPosition = new Vector2(localPoint.x, Axis3Knob.GetComponent<RectTransform>().localPosition.y);
            UpdateColour();
        }

        /// <summary>
        /// Rebuilds the colour from the four knob values according to PrimaryAxis, then pushes it
        /// to the shaders, the text fields and the CurrentColour image. In RGB modes the values
        /// slot straight into channels. In HSV modes they go through HSVToRGB, whose alpha of 1 is
        /// then replaced by axis3val1.
        /// </summary>
        public void UpdateColour() {
            var col = new Color(1, 1, 1, 1);
            float H, S;
            float V = 0;

            switch (PrimaryAxis) {
                case Axis.R:
                    col = new Color(axis1val1, axis2val1, axis2val2, axis3val1);
                    Color.RGBToHSV(col, out H, out S, out V);
                    // In every case UpdateColourSpaces gets axis2val1, axis2val2 and axis1val1 in
                    // that order; here col.g, col.b and col.r are those same values.
                    UpdateColourSpaces(col.g, col.b, col.r);
                    UpdateColourNumericValues(col.r, col.g, col.b, H, S, V);
                    CurrentColour.GetComponent<Image>().color = col;
                    break;

                case Axis.G:
                    col = new Color(axis2val1, axis1val1, axis2val2, axis3val1);
                    Color.RGBToHSV(col, out H, out S, out V);
                    UpdateColourSpaces(col.r, col.b, col.g);
                    UpdateColourNumericValues(col.r, col.g, col.b, H, S, V);
                    CurrentColour.GetComponent<Image>().color = col;
                    break;

                case Axis.B:
                    col = new Color(axis2val1, axis2val2, axis1val1, axis3val1);
                    Color.RGBToHSV(col, out H, out S, out V);
                    UpdateColourSpaces(col.r, col.g, col.b);
                    UpdateColourNumericValues(col.r, col.g, col.b, H, S, V);
                    CurrentColour.GetComponent<Image>().color = col;
                    break;

                case Axis.H:
                    col = Color.HSVToRGB(axis1val1, axis2val1, axis2val2);
                    // The HSV shown in the fields is recomputed from the RGB result, not copied
                    // from the knob values.
                    Color.RGBToHSV(col, out H, out S, out V);
                    UpdateColourSpaces(axis2val1, axis2val2, axis1val1);
                    UpdateColourNumericValues(col.r, col.g, col.b, H, S, V);
                    // The numeric call reads alpha from axis3val1 itself, so setting col.a after
                    // it still shows the right alpha.
                    col.a = axis3val1;
                    CurrentColour.GetComponent<Image>().color = col;
                    break;

                case Axis.S:
                    col = Color.HSVToRGB(axis2val1, axis1val1, axis2val2);
                    Color.RGBToHSV(col, out H, out S, out V);
                    UpdateColourSpaces(axis2val1, axis2val2, axis1val1);
                    UpdateColourNumericValues(col.r, col.g, col.b, H, S, V);
                    col.a = axis3val1;
                    CurrentColour.GetComponent<Image>().color = col;
                    break;

                case Axis.V:
                    col = Color.HSVToRGB(axis2val1, axis2val2, axis1val1);
                    Color.RGBToHSV(col, out H, out S, out V);
                    UpdateColourSpaces(axis2val1, axis2val2, axis1val1);
                    UpdateColourNumericValues(col.r, col.g, col.b, H, S, V);
                    col.a = axis3val1;
                    CurrentColour.GetComponent<Image>().color = col;
                    break;
            }
        }

        /// <summary>
        /// The slider's material receives the field's two values and the field's material receives
        /// the slider value, so each shader gets the position of the other control. The property
        /// names must match those in the shaders chosen by SetPrimaryAxis.
        /// </summary>
        public void UpdateColourSpaces(float other1, float other2, float main) {
            Axis1.GetComponent<Image>().material.SetFloat("_OtherAxis1", other1);
            Axis1.GetComponent<Image>().material.SetFloat("_OtherAxis2", other2);
            Axis2.GetComponent<Image>().material.SetFloat("_OtherAxis", main);
        }

        /// <summary>
        /// Writes all seven numeric fields and the hex field. In 0-255 mode an r of 0.5 gives
        /// floor(127.5) = 127; in 0-1 mode it shows as 0.5000. Alpha always comes from axis3val1,
        /// never from a colour argument.
        /// </summary>
        public void UpdateColourNumericValues(float r, float g, float b, float h, float s, float v) {
            if (Mode == ScaleMode.ZeroToOne) {
                InputRed.GetComponent<InputField>().text = r.ToString("F4");
                InputGreen.GetComponent<InputField>().text = g.ToString("F4");
                InputBlue.GetComponent<InputField>().text = b.ToString("F4");
                InputHue.GetComponent<InputField>().text = h.ToString("F4");
                InputSaturation.GetComponent<InputField>().text = s.ToString("F4");
                InputValue.GetComponent<InputField>().text = v.ToString("F4");
                InputAlpha.GetComponent<InputField>().text = axis3val1.ToString("F4");
            } else {
                InputRed.GetComponent<InputField>().text = Mathf.Floor(r * 255).ToString();
                InputGreen.GetComponent<InputField>().text = Mathf.Floor(g * 255).ToString();
                InputBlue.GetComponent<InputField>().text = Mathf.Floor(b * 255).ToString();
                InputHue.GetComponent<InputField>().text = Mathf.Floor(h * 255).ToString();
                InputSaturation.GetComponent<InputField>().text = Mathf.Floor(s * 255).ToString();
                InputValue.GetComponent<InputField>().text = Mathf.Floor(v * 255).ToString();
                InputAlpha.GetComponent<InputField>().text = Mathf.Floor(axis3val1 * 255).ToString();
            }
            // Without ShowAlpha the hex is built from a colour with alpha 1, the three-argument
            // Color constructor's default.
            if (ShowAlpha) {
                InputHex.GetComponent<InputField>().text = ColourHelper.ToRGBHex(new Color(r, g, b, axis3val1));
            } else {
                InputHex.GetComponent<InputField>().text = ColourHelper.ToRGBHex(new Color(r, g, b));
            }
        }

        /// <summary>
        /// Takes the axis as a string and maps it with AxisStringToEnum, so an unrecognised name
        /// falls back to R. Each call creates fresh materials for both Axis images, so the shader
        /// values set later apply to this picker's images alone.
        /// </summary>
        public void SetPrimaryAxis(string AxisString) {
            switch (AxisStringToEnum(AxisString)) {
                case Axis.R:
                    Axis1.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceR"));
                    Axis2.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceGB"));
                    PrimaryAxis = Axis.R;
                    break;

                case Axis.G:
                    Axis1.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceG"));
                    Axis2.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceRB"));
                    PrimaryAxis = Axis.G;
                    break;

                case Axis.B:
                    Axis1.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceB"));
                    Axis2.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceRG"));
                    PrimaryAxis = Axis.B;
                    break;

                case Axis.H:
                    Axis1.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceH"));
                    Axis2.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceSV"));
                    PrimaryAxis = Axis.H;
                    break;

                case Axis.S:
                    Axis1.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceS"));
                    Axis2.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceHV"));
                    PrimaryAxis = Axis.S;
                    break;

                case Axis.V:
                    Axis1.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceV"));
                    Axis2.GetComponent<Image>().material = new Material(Shader.Find("Unlit/ColorSpaceHS"));
                    PrimaryAxis = Axis.V;
                    break;
            }
            // Re-reads the colour on screen so the knobs move into the new layout while the colour
            // itself stays the same.
            SetAxisFromColour(CurrentColour.GetComponent<Image>().color);
            UpdateColour();
        }

        /// <summary>
        /// Inverse of UpdateColour: splits col into the primary value and the two field values for
        /// PrimaryAxis, moves the knobs to those fractions of the current rect sizes and stores
        /// them in the axis fields. Layout is forced first so sizes read on the first frame are not
        /// stale. Example: with PrimaryAxis S and pure red (1, 0, 0), H is 0, S is 1 and V is 1, so
        /// the slider knob goes to the top and the field knob to (0, Axis2H).
        /// </summary>
        public void SetAxisFromColour(Color col) {
            Canvas.ForceUpdateCanvases();
            float Axis1H = Axis1.GetComponent<RectTransform>().rect.height;
            float Axis2W = Axis2.GetComponent<RectTransform>().rect.width;
            float Axis2H = Axis2.GetComponent<RectTransform>().rect.height;
            float Axis3W = Axis3.GetComponent<RectTransform>().rect.width;

            // The slider knob keeps its x and z and the alpha knob keeps its y; only the
            // coordinate along each control changes.
            var axiscolor = Axis1Knob.GetComponent<RectTransform>().localPosition;
            var axis3color = Axis3Knob.GetComponent<RectTransform>().localPosition;

            float H, S;
            float V = 0;

            switch (PrimaryAxis) {
                case Axis.R:
                    Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector3(axiscolor.x, col.r * Axis1H, axiscolor.z);
                    Axis2Knob.GetComponent<RectTransform>().localPosition = new Vector3((col.g * Axis2W), col.b * Axis2H, 0);
                    axis1val1 = col.r;
                    axis2val1 = col.g;
                    axis2val2 = col.b;
                    break;

                case Axis.G:
                    Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector3(axiscolor.x, col.g * Axis1H, axiscolor.z);
                    Axis2Knob.GetComponent<RectTransform>().localPosition = new Vector3((col.r * Axis2W), col.b * Axis2H, 0);
                    axis1val1 = col.g;
                    axis2val1 = col.r;
                    axis2val2 = col.b;
                    break;

                case Axis.B:
                    Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector3(axiscolor.x, col.b * Axis1H, axiscolor.z);
                    Axis2Knob.GetComponent<RectTransform>().localPosition = new Vector3((col.r * Axis2W), col.g * Axis2H, 0);
                    axis1val1 = col.b;
                    axis2val1 = col.r;
                    axis2val2 = col.g;
                    break;

                case Axis.H:
                    Color.RGBToHSV(col, out H, out S, out V);
                    Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector3(axiscolor.x, H * Axis1H, axiscolor.z);
                    Axis2Knob.GetComponent<RectTransform>().localPosition = new Vector3((S * Axis2W), V * Axis2H, 0);
                    axis1val1 = H;
                    axis2val1 = S;
                    axis2val2 = V;
                    break;

                case Axis.S:
                    Color.RGBToHSV(col, out H, out S, out V);
                    Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector3(axiscolor.x, S * Axis1H, axiscolor.z);
                    Axis2Knob.GetComponent<RectTransform>().localPosition = new Vector3((H * Axis2W), V * Axis2H, 0);
                    axis1val1 = S;
                    axis2val1 = H;
                    axis2val2 = V;
                    break;

                case Axis.V:
                    Color.RGBToHSV(col, out H, out S, out V);
                    Axis1Knob.GetComponent<RectTransform>().localPosition = new Vector3(axiscolor.x, V * Axis1H, axiscolor.z);
                    Axis2Knob.GetComponent<RectTransform>().localPosition = new Vector3((H * Axis2W), S * Axis2H, 0);
                    axis1val1 = V;
                    axis2val1 = H;
                    axis2val2 = S;
                    break;
            }
            // The alpha knob is placed from col.a, and the alpha is taken from it.
            axis3val1 = col.a;
            Axis3Knob.GetComponent<RectTransform>().localPosition = new Vector3(col.a * Axis3W, axis3color.y, axiscolor.z);
            // UpdateColour then rebuilds the colour from the stored values, so CurrentColour and
            // the texts follow.
            UpdateColour();
        }

        /// <summary>
        /// Case-sensitive match on a single letter; any other string, such as "r" or "Red", gives
        /// R.
        /// </summary>
        public Axis AxisStringToEnum(string name) {
            switch (name) {
                case "R":
                    return Axis.R;
                case "G":
                    return Axis.G;
                case "B":
                    return Axis.B;
                case "H":
                    return Axis.H;
                case "S":
                    return Axis.S;
                case "V":
                    return Axis.V;
            }
            return Axis.R;
        }

        /// <summary>
        /// Only the displayed scale changes; the colour is left as it is.
        /// </summary>
        public void SwitchMode() {
            if (Mode == ScaleMode.ZeroTo255) {
                SetMode(ScaleMode.ZeroToOne);
            } else {
                SetMode(ScaleMode.ZeroTo255);
            }
        }

        /// <summary>
        /// The label names the other scale, the one SwitchMode would change to. UpdateColour then
        /// rewrites the numeric fields in the new scale.
        /// </summary>
        public void SetMode(ScaleMode mode) {
            Mode = mode;
            if (Mode == ScaleMode.ZeroToOne) {
                ModeText.GetComponent<Text>().text = "0 - 255";
            } else {
                ModeText.GetComponent<Text>().text = "0 - 1";
            }
            UpdateColour();
        }

        /// <summary>
        /// Opens the picker at DefaultColor and keeps any callbacks already assigned. Setting
        /// picked stops Start, if it has not run yet, from hiding the panel again.
        /// </summary>
        public void PickColor() {
            picked = true;
            gameObject.SetActive(true);
            SetAxisFromColour(DefaultColor);
        }

        /// <summary>
        /// Replaces OnPickedColour instead of adding to it; OnCancelPicker is left as it was.
        /// </summary>
        public void PickColor(OnPickedColourDelegate onPick) {
            picked = true;
            gameObject.SetActive(true);
            OnPickedColour = onPick;
            SetAxisFromColour(DefaultColor);
        }

        /// <summary>
        /// Replaces both callbacks, then opens at DefaultColor.
        /// </summary>
        public void PickColor(OnPickedColourDelegate onPick, OnCancelPickerDelegate onCancel) {
            picked = true;
            gameObject.SetActive(true);
            OnPickedColour = onPick;
            OnCancelPicker = onCancel;
            SetAxisFromColour(DefaultColor);
        }

        /// <summary>
        /// Only deactivates the panel: OnCancelPicker is not called, the callbacks stay assigned
        /// and picked stays set.
        /// </summary>
        public void HidePicker() {
            gameObject.SetActive(false);
        }
    }
}
