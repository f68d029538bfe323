/*
 * Moves its RectTransform in a straight line from m_StartPosition to the position it had at Start.
 * Progress advances each frame by smoothDeltaTime times animationSpeed while isPlaying is set.
 */
using UnityEngine;

namespace weldetro{
public class UIAnimatorTransform:UIAnimator
{
	public enum Animation
	{
		None,
		FlyInLeft,
		FlyInRight
	}

	[SerializeField] private Animation m_Animation;
	[SerializeField] private Vector3 m_FlyInOffset = Vector3.zero;
	[SerializeField] private Vector3 m_StartPosition = Vector3.zero;
	[SerializeField] private Vector3 m_EndPosition = Vector3.zero;
	private void Start()
	{
		RectTransform myRect = GetComponent<RectTransform>();
		if(myRect)
		{
			// The end point is the world-space position at Start, so the animation finishes where
			// the element was first placed.
			m_EndPosition = myRect.position;
		}
	}

	private void Update()
	{
		if(isPlaying)
		{
			animationTime += Time.smoothDeltaTime*animationSpeed;
			// Time is clamped to 1. A non-looping animation calls Stop, and a looping one stays at
			// 1. At speed 2, the move takes about half a second.
			if(animationTime > 1)
			{
				animationTime = 1;
				if(!isLooping)
				{
					Stop();
				}
			}
			
			
			Vector3 newPos = m_StartPosition + (m_EndPosition-m_StartPosition) * animationTime;
			
			RectTransform myRect = GetComponent<RectTransform>();
			if(myRect)
			{
				myRect.position = newPos;
			}
		}
	}
}

}
