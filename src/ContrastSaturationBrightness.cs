/*
 * Applies a brightness, saturation and contrast pass to a camera image. OnRenderImage clamps the
 * three public amounts, passes them to a material built from curShader and blits through it; with
 * no shader or no material it copies the image unchanged. The material exists only while the
 * component is enabled: it is built in Start, which OnEnable also calls, and destroyed on disable
 * or destroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ContrastSaturationBrightness : MonoBehaviour 
{
	public Shader curShader;
	public float brightnessAmount = 1.0f;
	public float saturationAmount = 1.0f;
	public float contrastAmount = 1.0f;
	
	private Material curMaterial;

	Material material 
	{
		get
		{
			return curMaterial;
		}
	}
	
	void Start()
	{
		// Without image effect support the component disables itself and so stops receiving
		// OnRenderImage calls.
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}

		if(!curMaterial && curShader != null && curShader.isSupported)
		{
			// HideAndDontSave keeps the material out of the hierarchy and scene saves, so it must
			// be destroyed explicitly, as OnDisable and OnDestroy do. OnEnable builds it again.
			curMaterial = new Material(curShader);
			curMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	
	void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
	{
		if(curShader != null)
		{
			// The clamped values are written back to the public fields, so a contrast of 0.5
			// becomes 1 and stays 1 in the inspector.
			brightnessAmount = Mathf.Clamp(brightnessAmount, 0.001f, 2.000f);
			saturationAmount = Mathf.Clamp(saturationAmount, 1.000f, 2.000f);
			contrastAmount = Mathf.Clamp(contrastAmount, 1.000f, 3.000f);

			if (curMaterial)
			{
				curMaterial.SetFloat("_BrightnessAmount", brightnessAmount);
				curMaterial.SetFloat("_SaturationAmount", saturationAmount);
				curMaterial.SetFloat("_ContrastAmount", contrastAmount);

				Graphics.Blit (sourceTexture, destTexture, curMaterial);
			}
			else
			{
				Graphics.Blit (sourceTexture, destTexture);
			}
		}
		else
		{
			Graphics.Blit (sourceTexture, destTexture);
		}
	}
	
	void OnEnable ()
	{
		Start();
	}

	void OnDisable ()
	{
		if(curMaterial)
		{
			DestroyImmediate(curMaterial);
			curMaterial = null;
		}
	}	
	
	void OnDestroy ()
	{
		if(curMaterial)
		{
			DestroyImmediate(curMaterial);
			curMaterial = null;
		}
	}
}
