/*
 * Renders the reflection camera by hand each frame into a render texture kept at screen size.
 * Update first calls ResizeTexture, which releases and replaces the texture whenever the screen
 * size differs from it. It then points the camera at that texture and enables the camera only for
 * one Render call, so the camera does not also render on its own.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

#region Class WorkbenchEffects
[ExecuteInEditMode]
public class WorkbenchEffects : PostEffectsBase
{
    #region Public Fields
    public RenderTexture m_RenderTexture;
    public Camera m_ReflectionMaskCamera;
    public Camera m_ReflectionCamera;
    #endregion Public Fields

    #region Private Methods

    private void ResizeTexture()
    {
        if (m_RenderTexture == null || Screen.width != m_RenderTexture.width || Screen.height != m_RenderTexture.height)
        {
            if (m_RenderTexture != null)
            {
                m_RenderTexture.Release();
            }
            m_RenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        }   
    }

    private void Update() 
    {
        ResizeTexture();

        m_ReflectionCamera.targetTexture = m_RenderTexture;
        m_ReflectionCamera.enabled = true;
        m_ReflectionCamera.Render();
        m_ReflectionCamera.enabled = false;
    }
    #endregion Private Methods
}
#endregion Class WorkbenchEffects
