/*
 * Drives one on-screen dialog and keeps the host application told of its state. Show and Hide
 * switch the GameObject on or off, set m_IsVisible and send a "displayDialog" plugin event whose
 * JSON holds the dialog name and a 1/0 visible flag, then refresh visibility and the UI manager's
 * fullscreen flag. A hidden dialog that fades on show sends this event only once FadeInCoroutine
 * brings the fade image up to m_MaxFadeAlpha. FadeOutCoroutine lowers alpha to zero and then calls
 * Hide. CloseDialog sends "closeDialog" before hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Jallator.UIWidgets;
using weldetro;
using weldetro.json;

namespace weldetro
{
	[ExecuteInEditMode]
	public class UnityDialog : Dialog, IPointerEnterHandler, IPointerExitHandler
	{
		#region Variables

		[SerializeField] private RectTransform m_RectTransform;
		[SerializeField] private Image m_MainPanel;
		[SerializeField] private Image m_FadeImage;

		#endregion /Variables


		#region Overrides
		public override void Initialise()
		{
			// Only root GameObjects can be kept across scene loads with DontDestroyOnLoad, so a
			// child dialog stays with its parent's lifetime.
			if (transform.parent == null)
			{
				DontDestroyOnLoad(gameObject);
			}

			m_RectTransform = gameObject.GetComponent<RectTransform>();
		}

		public override void Update()
		{
			Reset();
			UpdateMouseOver();
		}

		public override void Show()
		{
			try
			{
				base.Show();

				gameObject.SetActive(true);

				// Captured before the state below changes, so the fade only starts for a dialog
				// that was not already visible.
				bool wasVisible = visible;

				m_IsVisible = true;

				if (fadeOnShow)
				{
					// A dialog appearing now reports itself when its fade completes; an already
					// visible one reports again at once.
					if (!wasVisible)
					{
						StartCoroutine(FadeInCoroutine(fadeSpeed));
					}
					else
					{
						dialog_data data = new dialog_data();
						data.name = m_DialogName;
						data.visible = 1;

						ApplicationManager pManager = ApplicationManager.instance;
						if (pManager)
						{
							PluginEvent pEvent = new PluginEvent();
							pEvent.arg1 = JsonUtility.ToJson(data);
							pManager.SendPluginEvent("displayDialog", pEvent);
						}
					}
				}
				else
				{
					dialog_data data = new dialog_data();
					data.name = m_DialogName;
					data.visible = 1;

					ApplicationManager pManager = ApplicationManager.instance;
					if (pManager)
					{
						PluginEvent pEvent = new PluginEvent();
						pEvent.arg1 = JsonUtility.ToJson(data);
						pManager.SendPluginEvent("displayDialog", pEvent);
					}
				}

				UpdateVisiblity();

				UIManager uiManager = UIManager.instance;
				uiManager.UpdateFullscreenDialogFlag();
			}
			catch (Exception pException)
			{
				Debug.LogException(pException);
			}
		}

		public override void Hide()
		{
			try
			{
				base.Hide();

				gameObject.SetActive(false);

				m_IsVisible = false;

				weldetro.json.dialog_data data = new weldetro.json.dialog_data();
				data.name = m_DialogName;
				data.visible = 0;

				ApplicationManager appMgr = weldetro.ApplicationManager.instance;
				if (appMgr)
				{
					PluginEvent pEvent = new PluginEvent();
					pEvent.arg1 = JsonUtility.ToJson(data);
					appMgr.SendPluginEvent("displayDialog", pEvent);
				}

				UpdateVisiblity();

				//Close tooltips
				Tooltip tooltip = UIManager.instance.tooltip;
				if(tooltip && tooltip.referenceCount > 0)
				{
					tooltip.Close();
				}

				UIManager uiManager = UIManager.instance;
				uiManager.UpdateFullscreenDialogFlag();
			}
			catch (Exception pException)
			{
				Debug.LogException(pException);
			}
		}

		public override void Reset()
		{
		}

		#endregion /Overrides



		#region Mouse/Cursor Events

		public override void OnMouseOver()
		{
			// The isMouseOver guard sets the colour once per hover change rather than every frame;
			// alpha goes to 0.8 here and back to 0.5 in OnMouseNotOver.
			if (!isMouseOver)
			{
				if (m_MainPanel)
				{
					m_MainPanel.color = new Color(35f / 255f, 35f / 255f, 35f / 255f, 0.8f);
				}

				isMouseOver = true;
			}
		}

		public override void OnMouseNotOver()
		{
			if (isMouseOver)
			{
				if (m_MainPanel)
				{
					m_MainPanel.color = new Color(35f / 255f, 35f / 255f, 35f / 255f, 0.5f);
				}

				isMouseOver = false;
			}
		}

		private void TriggerPointerEnter()
		{
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			TriggerPointerEnter();
		}

		private void TriggerPointerExit()
		{
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			TriggerPointerExit();
		}
		#endregion /Mouse/Cursor Events


		#region Runtime
		public void CloseDialog()
		{
			//Tell the application that we're closing the dialog
			ApplicationManager appMgr = weldetro.ApplicationManager.instance;
			PluginEvent pEvent = new PluginEvent();
			// The payload is the dialog reference, not the JSON name/visible object used by
			// displayDialog events.
			pEvent.arg1 = m_DialogReference;
			if (appMgr)
			{
				appMgr.SendPluginEvent("closeDialog", pEvent);
			}

			//Close tooltips
			Tooltip tooltip = UIManager.instance.tooltip;
			if(tooltip)
			{
				tooltip.Close();
			}		

			Hide();
		}

		public void HandleSettingsChanged(string name, string value)
		{
			List<GameObject> children = Util.GetAllChildren(gameObject);
			// Each descendant is checked for both a slider and a switch, so an object holding both
			// gets the value twice.
			foreach(GameObject child in children)
			{
				SettingsSlider slider = child.GetComponent<SettingsSlider>();
				if(slider && slider.settingName == name)
				{
					slider.SetValue(value);
				}

				SettingsSwitch sw = child.GetComponent<SettingsSwitch>();
				if(sw && sw.settingName == name)
				{
					bool b = false;
					// A value bool.TryParse rejects, such as "1", leaves the switch as it was.
					if(bool.TryParse(value, out b))
					{
						sw.isOn = b;
					}
				}
			}
		}

		public void ClickGotoMainMenu()
		{
			ApplicationManager mgr = ApplicationManager.instance;
			// With no ApplicationManager the dialog stays open, since Hide runs only inside this
			// check.
			if(mgr)
			{
				Hide();
				mgr.ClickGotoMainMenu();
			}
		}

		public void FadeIn()
		{
			Show();
			isShowing = true;
			StartCoroutine(FadeInCoroutine(fadeSpeed));
		}

		public void FadeOut()
		{
			isHiding = true;
			StartCoroutine(FadeOutCoroutine(fadeSpeed));
		}

		public IEnumerator FadeInCoroutine(float speed)
		{
			Color color = m_FadeImage.color;
			// Alpha restarts from zero each time and rises by speed per second: with speed 2 and
			// m_MaxFadeAlpha 0.8 the fade takes about 0.4 seconds. If m_MaxFadeAlpha is zero or
			// less the loop never runs and no display event is sent.
			color.a = 0;
			m_FadeImage.color = color;


			while (color.a < m_MaxFadeAlpha)
			{
				color.a += Time.deltaTime * speed;
				m_FadeImage.color = color;
				yield return null;
				
				// Tested after the yield, so the event goes out on the frame after the maximum is
				// reached, and only once, because the loop then ends.
				if (color.a >= m_MaxFadeAlpha)
				{
					dialog_data data = new dialog_data();
					data.name = m_DialogName;
					data.visible = 1;

					ApplicationManager pManager = ApplicationManager.instance;
					if(pManager)
					{
						PluginEvent pEvent = new PluginEvent();
						pEvent.arg1 = JsonUtility.ToJson(data);
						pManager.SendPluginEvent("displayDialog", pEvent);
					}
				}
			}

			isShowing = false;
		}

		public IEnumerator FadeOutCoroutine(float speed)
		{
			Color color = m_FadeImage.color;
			color.a = m_MaxFadeAlpha;
			m_FadeImage.color = color;
			
			// The last step can leave alpha slightly below zero. Hide then deactivates the object
			// and reports it hidden, and isHiding is cleared only after that.
			while (color.a > 0f)
			{
				color.a -= Time.deltaTime * speed;	
				m_FadeImage.color = color;
				yield return null;
			}
			
			Hide();
			isHiding = false;
		}

		#endregion /Runtime

	} 


} 
