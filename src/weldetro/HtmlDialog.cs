/*
 * Presents an HTML view as a Unity UI dialog. Initialise caches the RawImage, HtmlWindowCEF and
 * RectTransform on the same GameObject, keeps it across scene loads and leaves it hidden. Show
 * makes the image and window visible and calls Reset to size and place the rect. It then reports
 * visibility to ApplicationManager as a "displayDialog" plugin event whose JSON holds the dialog
 * name and visible 1, either at once or when the fade-in coroutine finishes. Hide stops any
 * running fade and reports visible 0 the same way, and Update keeps the RawImage in step with the
 * visible flag every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro 
{
	public class HtmlDialog : Dialog {
		#region private properties


		[SerializeField]
		protected bool m_ScaleX; // horizontal (X) stretch?
		[SerializeField]
		protected bool m_ScaleY; // vertical (Y) stretch?
		[SerializeField]
		protected bool m_IsExternalDialog; // killed inside dialog?

		#endregion

		#region public properties
		
		public string url = "null"; 

		[SerializeField]
		protected string m_anchor = "top_left";

		[SerializeField]
		protected Vector2 m_dialogPosition = new Vector2(0.0f, 0.0f);
		[SerializeField]
		protected Vector2 m_dialogSize = new Vector2(1.0f, 1.0f);

		[SerializeField]
		protected Vector2I m_PixelPosition = new Vector2I(0, 0);
		[SerializeField]
		protected Vector2I m_PixelSize = new Vector2I(1, 1);
		
		[SerializeField]
		protected bool m_UseRelativePosition = true;

		private int data;
		/// <summary>
		/// Set only when Show fades in, and nulled after being stopped so a later Hide does not
		/// stop it again.
		/// </summary>
		private Coroutine m_FadeCoroutine;
		
		public bool isLoaded = false;
		public bool bStandalone = false;
		
		#endregion

		// ####################################################################	
		// ####################################################################	
		// #### Public Interface

		#region - Properites

		public UnityEngine.UI.RawImage m_RawImage;
		public HtmlWindowCEF m_HtmlWindow;	// the attached HTML window
		public RectTransform m_RectTransform;	

		public bool isExternalDialog
		{
			get { return m_IsExternalDialog; }
			set { m_IsExternalDialog = value; }
		}

		public string anchor
		{
			get { return m_anchor; }
			set { m_anchor = value; }
		}

		public Vector2I pixelPosition
		{
			get { return m_PixelPosition; }
			set { m_PixelPosition = value; }
		}

		public Vector2I pixelSize
		{
			get { return m_PixelSize; }
			set { m_PixelSize = value; }
		}


		public Vector2 dialogPosition
		{
			get { return m_dialogPosition; }
			set { m_dialogPosition = value; }
		}

		public Vector2 dialogSize
		{
			get { return m_dialogSize; }
			set { m_dialogSize = value; }
		}

		#endregion

		#region - Lifecycle

		/// <summary>
		/// Ends with Hide, so a freshly initialised dialog sends a visible 0 event and stays hidden
		/// until Show is called.
		/// </summary>
		public override void Initialise()
		{
			DontDestroyOnLoad (gameObject);
			m_RawImage = gameObject.GetComponent<RawImage> ();
                m_HtmlWindow = gameObject.GetComponent<HtmlWindowCEF>();
			m_RectTransform = gameObject.GetComponent<RectTransform> ();
			isExternalDialog = true;
            gameObject.name = m_DialogName;
			Hide ();
		}

		public void Unload() {

		}

		#endregion

		#region - Effects 

		/// <summary>
		/// The RawImage is looked up after the one-second wait, so the component present at that
		/// moment is the one enabled.
		/// </summary>
		private IEnumerator MakeImageVisibleCoroutine()
		{
			yield return new WaitForSeconds (1.0f);
			RawImage rawImage = GetComponent<RawImage> ();
			if (rawImage) {
				rawImage.enabled = true;
			}
		}

		private void MakeImageVisible()
		{
			StartCoroutine (MakeImageVisibleCoroutine ());
		}

		#endregion

		public override void UpdateVisiblity()
		{
			// Runs every frame from Update, so the RawImage follows the inherited visible flag
			// even when that flag is changed elsewhere.
			if (m_RawImage)
			{
				if (visible)
				{
					m_RawImage.enabled = true;
				}
				else
				{
					m_RawImage.enabled = false;
				}
			}
		}

		public override void Update()
		{
			UpdateVisiblity();

			if (visible) {
				// The colour ramps from zero to white over m_DialogFadeTime seconds after showing.
				// Multiplying Color.white also scales alpha, so halfway through gives (0.5, 0.5,
				// 0.5, 0.5). After the fade time the colour stays plain white.
				if (timeSinceShow <= m_DialogFadeTime) {
					m_RawImage.color = Color.white * (timeSinceShow / m_DialogFadeTime);
				} else if (timeSinceShow <= 5) {
					m_RawImage.color = Color.white;
				} else {
					m_RawImage.color = Color.white;
				}	
			}				
		}

		public override void Show()
		{
			try
			{
				base.Show();
				m_IsVisible = true;

				if (m_RawImage) {	
					// Starts as fully transparent black, so the image shows nothing until Update
					// or the fade raises the colour.
					m_RawImage.color = Color.white * 0.0f;	
					m_RawImage.enabled = true;
				}
	
				if (m_HtmlWindow)
				{
					m_HtmlWindow.visible = true;
				}
				
				// Size and position are recomputed on every show, so screen-size changes made
				// between shows are picked up.
				Reset ();
				
				// With fadeOnShow, the visible 1 event waits until ScreenFadeIn reaches full
				// alpha; otherwise it is sent right away.
				if (fadeOnShow) {
					m_FadeCoroutine = StartCoroutine (ScreenFadeIn (0.5f));
				} else {
					json.dialog_data dialogData2 = new json.dialog_data();
					dialogData2.name = m_DialogName;
					dialogData2.visible = 1;

					ApplicationManager applicationManager = ApplicationManager.instance;
					if (applicationManager)
					{		
						PluginEvent pluginEvent2 = new PluginEvent();
						pluginEvent2.arg1 = JsonUtility.ToJson(dialogData2);
						applicationManager.SendPluginEvent("displayDialog", pluginEvent2);
					}

				}
			}
			catch(Exception e)
			{
				// Only the message is logged, and any steps after the one that failed are skipped.
				Debug.Log(e.Message);
			}
		}

	    public IEnumerator ScreenFadeIn(float speed)
	    {
			Color color = m_RawImage.color;
			color.a = 0;

			m_RawImage.color = color;

			// Alpha rises by speed per second, so the 0.5 passed by Show takes about two seconds
			// to reach 1. RGB is kept from the current colour.
			while( color.a < 1.0f )
			{
				color.a += Time.deltaTime * speed;
				m_RawImage.color = color;

				yield return null;		
			}

			if(color.a >= 1.0f)
			{
				json.dialog_data dialogData2 = new json.dialog_data();
				dialogData2.name = m_DialogName;
				dialogData2.visible = 1;

				ApplicationManager applicationManager = ApplicationManager.instance;
				if (applicationManager)
				{		
					PluginEvent pluginEvent2 = new PluginEvent();
					pluginEvent2.arg1 = JsonUtility.ToJson(dialogData2);
					applicationManager.SendPluginEvent("displayDialog", pluginEvent2);
				}
			}				
	    }
		public override void Hide()
		{
			try
			{
				// Stopping the fade first keeps ScreenFadeIn from sending visible 1 after this
				// method has sent visible 0.
				if (m_FadeCoroutine != null) {
					StopCoroutine (m_FadeCoroutine);
					m_FadeCoroutine = null;
				}
				base.Hide();
				m_IsVisible = false;

				if (m_RawImage) {
					m_RawImage.enabled = false;
				}

				if (m_HtmlWindow) {
					m_HtmlWindow.visible = false;	
				}			

				json.dialog_data dialogData2 = new json.dialog_data();
				dialogData2.name = m_DialogName;
				dialogData2.visible = 0;

				ApplicationManager applicationManager = ApplicationManager.instance;
				if (applicationManager)
				{		
					PluginEvent pluginEvent2 = new PluginEvent();
					pluginEvent2.arg1 = JsonUtility.ToJson(dialogData2);
					applicationManager.SendPluginEvent("displayDialog", pluginEvent2);
				}
			}
			catch(Exception e)
			{
				Debug.Log(e.Message);
			}
		}

	    public void Load()
	    {

	    }


		#region Private Implementation

		// Position the HTML window using it's RectTransform anchoredPosition property
		private void UpdatePosition()
		{
			if (m_RectTransform)
			{
				// Screen.height cancels out, leaving y = -(pixelY + pixelHeight). For example,
				// pixelY 100 with height 200 gives an anchored y of -300. The offset therefore
				// combines the downward position and the height.
				m_RectTransform.anchoredPosition = new Vector2(m_PixelPosition.x, (-Screen.height + ((Screen.height - m_PixelPosition.y) - m_PixelSize.y)));
			}
		}

		#endregion


		public override void Reset()
		{
			// m_PixelSize is stored before UpdatePosition, which reads it. The position comes from
			// m_PixelPosition as already set, not from GetPixelPosition.
			Vector2I vPixelSize = GetPixelSize();

			float iPixelWidth = vPixelSize.x;
			float iPixelHeight = vPixelSize.y;

			m_PixelSize = vPixelSize;

			HtmlWindowCEF htmlWindowCEF = gameObject.GetComponent<HtmlWindowCEF>();
			if (htmlWindowCEF)
			{
				htmlWindowCEF.SetSize((int)iPixelWidth, (int)iPixelHeight);
			}

			RectTransform rectTransform = GetComponent<RectTransform>();
			if (rectTransform)
			{
				rectTransform.sizeDelta = new Vector2(iPixelWidth, iPixelHeight);
			}

			UpdatePosition();
		}

		public void MoveInHierarchy(int delta)
		{
			int siblingIndex = this.gameObject.transform.GetSiblingIndex();
			// A positive delta moves the object later among its siblings, and on a Unity UI canvas
			// later siblings draw on top of earlier ones.
			transform.SetSiblingIndex(siblingIndex + delta);
		}

        public bool UpdateTexture()
        {

            return false;
        }

		public void SetPixelPosition(Vector2 pixelPosition)
		{
			// The casts truncate toward zero, so 10.7 becomes 10. The new position takes effect
			// only at the next Reset, which calls UpdatePosition.
			this.m_PixelPosition = new Vector2I((int)pixelPosition.x, (int)pixelPosition.y);
		}

		public Vector2I GetPixelSize()
		{
			double iPixelWidth = m_dialogSize.x;
			double iPixelHeight = m_dialogSize.y;
			double iScreenWidth = Screen.width;
			double iScreenHeight = Screen.height;
			
			// A component whose integer part is 0 (any value in (-1, 1)) means full screen: screen
			// size over the reference size, which the multiplication below turns back into the
			// screen size. Otherwise the divide and multiply cancel, so 640 stays 640, while the
			// default 1.0 gives 1 pixel.
			if((int)iPixelWidth == 0)
			{
				iPixelWidth = iScreenWidth / Dialog.REFERENCE_WIDTH;
			}
			else
			{
				iPixelWidth /= Dialog.REFERENCE_WIDTH;
			}
			
			if((int)iPixelHeight == 0)
			{
				iPixelHeight = iScreenHeight / Dialog.REFERENCE_HEIGHT;
			}
			else
			{
				iPixelHeight /= Dialog.REFERENCE_HEIGHT;
			}
			
			int nPixelWidth = (int)(iPixelWidth * Dialog.REFERENCE_WIDTH);
			int nPixelHeight = (int)(iPixelHeight * Dialog.REFERENCE_HEIGHT);
			return new Vector2I(nPixelWidth, nPixelHeight);
		}

		public virtual Vector2I GetPixelPosition()
		{
			float iScreenWidth = Dialog.REFERENCE_WIDTH;
			float iScreenHeight = Dialog.REFERENCE_HEIGHT;
			
			// Positions are fractions of the reference resolution, not of the live screen,
			// truncated to integers: an x of 0.25 gives a quarter of REFERENCE_WIDTH.
			float iPixelX = (int)(m_dialogPosition.x * iScreenWidth);
			float iPixelY = (int)(m_dialogPosition.y * iScreenHeight);
			
			return new Vector2I((int)iPixelX, (int)iPixelY);
		}
	}
}
