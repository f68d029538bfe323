/*
 * Base class for UI dialogs. It keeps visibility, z-order, name, fade and override settings, and
 * records when the dialog was last shown and hidden. Show and Hide stamp those times and switch
 * useGUILayout on or off. Subclasses override the virtual hooks, and UpdateMouseOver calls the
 * mouse hooks after testing the pointer against the dialog's rectangle.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro;

namespace weldetro
{
	public class Dialog : MonoBehaviour
	{
		public static int 							REFERENCE_WIDTH = 1920;
		public static int 							REFERENCE_HEIGHT = 1080;
		
		/// <summary>
		/// Only readable through visible; it can be changed by subclasses or in the inspector, and
		/// not by Show or Hide here.
		/// </summary>
		[SerializeField] protected bool				m_IsVisible = false;
		[SerializeField] protected int 				m_Zorder = 0;
		[SerializeField] protected string 			m_DialogName = string.Empty;
		[SerializeField] protected string			m_DialogReference = string.Empty;
		[SerializeField] protected float 			m_ShowTime = 0;
		[SerializeField] protected float 			m_HideTime = 0;
		[SerializeField] protected bool 			m_IsMouseOver;
		[SerializeField] protected float 			m_DialogFadeTime = 0.15f;
		[SerializeField] protected bool				m_IsHiddenDialog = false;
		[SerializeField] protected bool 			m_OverrideShow = false;
		[SerializeField] protected bool				m_OverrideHide = false;
		[SerializeField] private bool 				m_DialogEnabled = true;

		[Header("Fade")]
		[SerializeField] public float 				m_MaxFadeAlpha = 1.0f;
		[SerializeField] private float				m_FadeSpeed = 0.5f;
		[SerializeField] private bool 				m_FadeOnShow = false;
		[SerializeField] private bool 				m_FadeOnHide = false;
		[SerializeField] private bool				m_IsShowing = false;
		[SerializeField] private bool				m_IsHiding = false;
		[SerializeField] private bool				m_IsExcludeMouseOver = false;
		[SerializeField] private RectTransform 		m_ObjectRectTransform;
		
		public float	fadeSpeed 		{ get { return m_FadeSpeed;} set { m_FadeSpeed = value; } }
		public bool		fadeOnShow 		{ get { return m_FadeOnShow;} set { m_FadeOnShow = value; } }
		public bool		fadeOnHide 		{ get { return m_FadeOnHide;} set { m_FadeOnHide = value; } }
		public bool		isShowing 		{ get { return m_IsShowing;} set { m_IsShowing = value; } }
		public bool		isHiding 		{ get { return m_IsHiding;} set { m_IsHiding = value; } }
		public float	showTime 		{ get { return m_ShowTime;} set { m_ShowTime = value; } }
		public float	hideTime 		{ get { return m_HideTime;} set { m_HideTime = value; } }
		/// <summary>
		/// Seconds since the last Show, measured on Time.time; it reads Time.time itself if Show
		/// has never been called.
		/// </summary>
		public float	timeSinceShow 	{ get { return Time.time - m_ShowTime; } }
		public float	timeSinceHide 	{ get { return Time.time - m_HideTime; } }
		public bool		visible 		{ get { return m_IsVisible;} }
		public bool		isMouseOver 	{ get { return m_IsMouseOver; } set { m_IsMouseOver = value; } }
		public int		Zorder 			{ get { return m_Zorder; } set { m_Zorder = value; } }
		public string	dialogName 		{ get { return m_DialogName; } set { m_DialogName = value; } }
		public string	dialogReference	{ get { return m_DialogReference; } set { m_DialogReference = value; } }
		public bool 	isHiddenDialog 	{ get { return m_IsHiddenDialog; } set { m_IsHiddenDialog = value; } }
		public bool 	isExcludeMouseOver { get { return m_IsExcludeMouseOver; } set { m_IsExcludeMouseOver = value; } }

		public bool 	overrideShow 	{ get { return m_OverrideShow; } set { m_OverrideShow = value; } }
		public bool 	overrideHide 	{ get { return m_OverrideHide; } set { m_OverrideHide = value; } }
		public bool 	dialogEnabled 	{ get { return m_DialogEnabled; } set { m_DialogEnabled = value; } }

		/// <summary>
		/// Start is not virtual, so subclasses change startup behaviour by overriding Initialise.
		/// </summary>
		void Start()
		{
			Initialise();
			useGUILayout = false;
		}
		
		public virtual void Initialise()
		{
			useGUILayout = false;
		}
		
		public virtual void Update() 
		{
		}
		
		public virtual void Show()
		{
			m_ShowTime = Time.time;
			// Turns on the OnGUI layout pass only while the dialog is shown; Hide and Initialise
			// turn it off again.
			useGUILayout = true;
		}
		public virtual void Hide()
		{
			m_HideTime = Time.time;
			useGUILayout = false;
		}
		
		public virtual void Reset()
		{
		}
		
		public virtual void UpdateVisiblity()
		{
		}
		
		public virtual void OnMouseOver()
		{
		}
		public virtual void OnMouseNotOver()
		{
		}
		
		public void	UpdateMouseOver()
		{
			// The RectTransform is looked up once and cached for later calls.
			if(!m_ObjectRectTransform)
			{
				m_ObjectRectTransform = gameObject.GetComponent<RectTransform>();
			}
			
			// A null camera treats the rectangle as screen space overlay, so this test assumes an
			// overlay canvas.
			if (UnityEngine.RectTransformUtility.RectangleContainsScreenPoint (m_ObjectRectTransform, UnityEngine.Input.mousePosition, null)) 
			{
				OnMouseOver();
			} 
			else 
			{
				OnMouseNotOver();
			}
		}

	}
}
