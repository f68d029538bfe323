/*
 * One row in the online session list. It shows a session's name, scenery, player count and
 * latency, and reports back to its owning OnlineMenu. ClickSession copies the row's ids and
 * session into the owner's selection, and a second pointer click after the tap interval joins that
 * session through the owner. Each frame, the row highlights its button when the owner's selected
 * id matches its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace weldetro
{
    public class OnlineMenuSessionItem : MonoBehaviour, IPointerClickHandler
    {
        public OnlineMenu m_Owner;
        public string m_SessionId = string.Empty;
        public string m_SceneId = string.Empty;
        public string m_Type = string.Empty;
        public Text m_NameText;
        public Text m_SceneryText;
        public Text m_PlayersText;
        public Text m_LatencyText;
        public Text m_TypeText;

        public Button m_Button;

        /// <summary>
        /// The button's normal colour when not selected and when selected; Update switches between
        /// them every frame.
        /// </summary>
        public Color    m_NormalColor = new Color32(34, 34, 34, 255);
        public Color    m_HighlightedColor = new Color32(77, 131, 37, 255);


        /// <summary>
        /// Tap counter for the double-tap join. It is reset only when a join fires.
        /// </summary>
        private int tap = 0;
		private float interval = 2f; // time btwn each tap
        private bool readyForDoubleTap = false;

        public weldetro.json.session m_Session = new weldetro.json.session();

        public string sessionId
        {
            get
            {
                return m_SessionId;
            }
            set
            {
                m_SessionId = value;
            }
        }
        public string sceneId
        {
            get
            {
                return m_SceneId;
            }
            set
            {
                m_SceneId = value;
            }
        }
        public string type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }
        public weldetro.json.session session
        {
            get
            {
                return m_Session;
            }
            set
            {
                m_Session = value;
            }
        }
		public OnlineMenu owner
		{
			get
			{
				return m_Owner;
			}
			set
			{
				m_Owner = value;
			}
		}

        /// <summary>
        /// The first click starts a timer that sets readyForDoubleTap after interval seconds, and a
        /// later click joins only once that has happened. With the default 2 seconds, clicks at 0s
        /// and 0.5s do nothing more, while a click at 2.5s joins and resets the counter and flag.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
			tap++;

			if(tap == 1)
			{
				StartCoroutine(DoubleTapInterval());
			}
			else if(tap > 1 && readyForDoubleTap)
			{
				ClickJoinSession();
				tap = 0;
				readyForDoubleTap = false;
			}
        }

		IEnumerator DoubleTapInterval()
		{
			yield return new WaitForSeconds(interval);
			readyForDoubleTap = true;
		}

		public void SetName(string val)
		{
			m_NameText.text = val;
		}
		public void SetScenery(string val)
		{
			m_SceneryText.text = val;
		}
		public void SetPlayers(string val)
		{
			m_PlayersText.text = val;
		}
		public void SetLatency(string val)
		{
			m_LatencyText.text = val;
		}
        /// <summary>
        /// Makes this row the owner's selection, including the scene id, which the double-tap path
        /// leaves alone.
        /// </summary>
        public void ClickSession()
        {
            if (m_Owner)
            {
                m_Owner.selectedSessionId = m_SessionId;
                m_Owner.selectedSceneId = m_SceneId;
                m_Owner.selectedSession = m_Session;
            }
        }
        public void ClickJoinSession()
        {
            if (m_Owner)
            {
                m_Owner.selectedSessionId = m_SessionId;
                m_Owner.selectedSession = m_Session;
                m_Owner.ClickJoinSession();
            }
        }

        /// <summary>
        /// Rewrites the button's normal colour every frame, so the highlight follows the owner's
        /// selection without any notification. Rows with no owner are left as they are.
        /// </summary>
        void Update()
        {
            if (m_Owner)
            {
                if (m_Owner.selectedSessionId == m_SessionId)
                {
                    if (m_Button)
                    {
                        ColorBlock colors = m_Button.colors;
                        colors.normalColor = m_HighlightedColor;
                        m_Button.colors = colors;
                    }
                }
                else
                {
                    if (m_Button)
                    {
                        ColorBlock colors = m_Button.colors;
                        colors.normalColor = m_NormalColor;
                        m_Button.colors = colors;
                    }
                }
            }
        }
    }
}
