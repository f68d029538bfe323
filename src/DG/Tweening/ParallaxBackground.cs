using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenAnimationExtensions
    {
        /// <summary>
        /// True when the component is a T or a subclass of it.
        /// </summary>
        public static bool IsSameOrSubclassOf<T>(this Component t)
        {
            return t is T;
        }
    }
}

[System.Serializable]
public class ParallaxObject
{
    public RectTransform transformObject = new RectTransform();
    public float ObjectMovementRatio;
}

public class FakeParallax : MonoBehaviour
{
    public RectTransform CanvasReference;
    public List<ParallaxObject> parallaxObjectList02 = new List<ParallaxObject>();
    Vector2 m_TargetMousePosition = Vector2.zero;
    Vector2 m_CurrentMousePosition = Vector2.zero;
    Vector2 m_PreviousMousePosition = Vector2.zero;
    Vector2 m_startPositions;

    public float speed = 0.2f;
    public float subtletyBias = 1;

    private void Update()
    {
        // Stored before smoothing, so the difference below is this frame's step of the smoothed
        // position.
        m_PreviousMousePosition = m_TargetMousePosition;

        //takes our mouse position on the screen
        m_CurrentMousePosition = Input.mousePosition;

        //gradually changes target  mouse position on screen to our actual mouse position based on target * deltatime * our speed
        m_TargetMousePosition += (m_CurrentMousePosition - m_TargetMousePosition) * (Time.deltaTime * speed);

        //returns the target mouse position vs previous mouse position
        Vector2 mouseMovement = m_PreviousMousePosition - m_TargetMousePosition;
        //scales the target mouse movement relative to the screen size and not pixels
        mouseMovement = new Vector2(mouseMovement.x / Screen.width, mouseMovement.y / Screen.height);

        // Layers stay still for the first 2 s while the smoothing above keeps running from (0,0).
        if (Time.timeSinceLevelLoad > 2.0f)
        {
            for (int i = 0; i < parallaxObjectList02.Count; i++)
            {
                // Step is a screen fraction; a 1% width step with ratio 50 and bias 1 moves 0.5
                // units.
                parallaxObjectList02[i].transformObject.transform.Translate(mouseMovement.x  * parallaxObjectList02[i].ObjectMovementRatio * subtletyBias, mouseMovement.y * parallaxObjectList02[i].ObjectMovementRatio * subtletyBias, 0);
            }
        }
    }
}
