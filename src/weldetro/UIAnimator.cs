/*
 * Base for UI animations. It stores a playing flag, a looping flag, a normalized animation time
 * and a speed, and its virtual Play and Stop have empty bodies here.
 */
using UnityEngine;

namespace weldetro{
public class UIAnimator:MonoBehaviour
{
	
	[SerializeField] private bool m_IsPlaying;
	[SerializeField] private bool m_IsLooping;
	/// <summary>
	/// Progress from 0 to 1; UIAnimatorTransform advances it and clamps it at 1.
	/// </summary>
	[SerializeField] private float m_AnimationTime = 0;
	[SerializeField] private float m_AnimationSpeed = 1;

	public float animationTime{get{return m_AnimationTime;} set{m_AnimationTime = value;}}
	public bool isLooping{get{return m_IsLooping;} set{m_IsLooping = value;}}
	/// <summary>
	/// Read-only here; no shown code changes m_IsPlaying apart from serialization.
	/// </summary>
	public bool isPlaying{get{ return m_IsPlaying;}}
	public float animationSpeed{ get {return m_AnimationSpeed;} set{m_AnimationSpeed = value;}}
	
	private void Start()
	{
		
	}

	private void Update()
	{
		
	}
	
	public virtual void Play()
	{
		
	}

	public virtual void Stop()
	{
		
	}
	
}

}
