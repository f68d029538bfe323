/*
 * Grows a UI image and swaps the outline, icon and label colours while a hover flag is set, then
 * eases back when it clears. PointerTrigger and PointerTriggerExit only flip the flag; FixedUpdate
 * reads it once the level is a second old and applies scale and colours.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public class MouseOverScaler : MonoBehaviour
{   
    public float maxScaleValue = 3f;
    public SVGImage svgIconImage;
    public Text buttonName;
    public Image displayImage;
    public Color initialIconColor;
    public Color iconColorChange;
    public Image mouseOverImage;
    public float scaleSpeed = 0.08f;
    bool mouseOver;
    Vector3 maxScale;
    Vector3 initialScale;
    Vector3 referenceScale;
    Vector3 velocity = Vector3.zero;
    Outline outline;
    public Color initialOutlineColor;
    public Color outlineColorChange;
    
    void Start()
    {
        // Z stays 1, so only width and height grow; a maxScaleValue of 3 triples them.
        maxScale = new Vector3(maxScaleValue, maxScaleValue, 1);
        initialScale = displayImage.transform.localScale;
        referenceScale = initialScale;
        // Needs an Outline on the same object, or every effectColor write here and later throws.
        outline = GetComponent<Outline>();
        outline.effectColor = initialOutlineColor;
        mouseOverImage.enabled = false;
        svgIconImage.color = initialIconColor;
        buttonName.color = initialIconColor;
    }

    public void PointerTrigger()
    {
        mouseOver = true;
    }

    public void PointerTriggerExit()
    {
        mouseOver = false;
    }

    private void FixedUpdate()
    {
        if (Time.timeSinceLevelLoad > 1f)
        {
            if (mouseOver)
            {
                displayImage.transform.localScale = Vector3.SmoothDamp(displayImage.transform.localScale, maxScale, ref velocity, scaleSpeed, Mathf.Infinity, Time.smoothDeltaTime);
                // Keeps the last grown scale as the starting point for shrinking.
                referenceScale = displayImage.transform.localScale;
                outline.effectColor = outlineColorChange;
                svgIconImage.color = iconColorChange;
                buttonName.color = iconColorChange;
                mouseOverImage.enabled = true;
            }

            else if (!mouseOver)
            {
                // Uses a 0.009 s smooth time, far shorter than scaleSpeed, so shrinking is almost
                // immediate.
                displayImage.transform.localScale = Vector3.SmoothDamp(referenceScale, initialScale, ref velocity, 0.009f, Mathf.Infinity, Time.smoothDeltaTime);
                outline.effectColor = initialOutlineColor;
                svgIconImage.color = initialIconColor;
                buttonName.color = initialIconColor;
                mouseOverImage.enabled = false;
            }
        }
    }
} 
