/*
 * A MonoBehaviour holding show and hide fade flags, a maximum alpha of 1 and a fade speed of 0.5,
 * with empty Start and Update.
 */
using UnityEngine;

public class UIAnimatorFade:MonoBehaviour
{
	private bool m_FadeOnShow;
	private bool m_FadeOnHide;
	private bool m_IsShowing;
	private bool m_IsHiding;
	private float m_MaxFadeAlpha = 1;
	private float m_FadeSpeed = 0.5f;
	
	
	private void Start()
	{
		
	}

	private void Update()
	{
		
	}
}
