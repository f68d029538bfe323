/*
 * Runs a step-by-step wizard over an array of page objects and shows one page at a time. m_PageIdx
 * picks the page. MakePageActive hides each other active page, calling its
 * FBWizardPage.OnPageDisable first, then shows the chosen page and calls OnPageEnable. Each frame,
 * Update picks one of three button panels from the index. Next and previous clamp the index to the
 * array. Close and finish raise events, and any exception from a listener is logged, not rethrown.
 */
using System;


using UnityEngine;
using UnityEngine.Events;


namespace PRIBETRO
{
    public class FBWizardBase : MonoBehaviour
    {
        /// <summary>
        /// Raised by ClickClose, which hides no pages itself.
        /// </summary>
        [SerializeField]
        public UnityAction onClose;
        /// <summary>
        /// Raised by ClickFinish after every page has been hidden.
        /// </summary>
        [SerializeField]
        public UnityAction onFinish;
        /// <summary>
        /// Position in m_Pages of the shown page; the click handlers keep it within 0 to Length-1.
        /// </summary>
        [SerializeField]
        protected int m_PageIdx;
        [SerializeField]
        protected GameObject[] m_Pages;
        [SerializeField]
        protected GameObject m_FirstPageButtons;
        [SerializeField]
        protected GameObject m_NormalPageButtons;
        [SerializeField]
        protected GameObject m_LastPageButtons;

        /// <summary>
        /// Setting this neither clamps the value nor changes the shown page, so call MakePageActive
        /// afterwards.
        /// </summary>
        public int pageIdx
        {
            get => m_PageIdx;
            set => m_PageIdx = value;
        }

        public GameObject firstPageButtons
        {
            get => m_FirstPageButtons;
            set => m_FirstPageButtons = value;
        }

        public GameObject normalPageButtons
        {
            get => m_NormalPageButtons;
            set => m_NormalPageButtons = value;
        }

        public GameObject lastPageButtons
        {
            get => m_LastPageButtons;
            set => m_LastPageButtons = value;
        }

        public virtual void OnBecameVisible()
        {
            m_PageIdx = 0;
            MakePageActive();
        }

        public virtual void OnEnable()
        {
            m_PageIdx = 0;
            MakePageActive();
        }

        // Use this for initialization
        public virtual void Start()
        {
        }

        // Update is called once per frame
        public virtual void Update()
        {
            // Runs each frame, so the button panels follow any index change without further calls.
            UpdateButtonsPanel();
        }

        public virtual void DeactiveAll()
        {
            // Unlike MakePageActive, this leaves no page shown.
            foreach (GameObject page in m_Pages)
            {
                if (page.activeSelf)
                {
                    FBWizardPage wizPage = page.GetComponent<FBWizardPage>();
                    if (wizPage)
                        wizPage.OnPageDisable();

                    page.SetActive(false);
                }
            }
        }

        public virtual void MakePageActive()
        {
            // m_Pages must hold at least one entry and m_PageIdx must be in range, or this index
            // throws.
            GameObject newPage = m_Pages[m_PageIdx];

            // deactive all other pages --- make the new page active
            foreach (GameObject page in m_Pages)
            {
                // Skipping the target avoids a disable call just before it is enabled again.
                if (page.activeSelf && page != newPage)
                {
                    FBWizardPage wizPage = page.GetComponent<FBWizardPage>();
                    if (wizPage)
                        wizPage.OnPageDisable();

                    page.SetActive(false);
                }
            }

            if (newPage)
            {
                newPage.SetActive(true);

                FBWizardPage wizPage = newPage.GetComponent<FBWizardPage>();
                if (wizPage)
                    wizPage.OnPageEnable();
            }
        }

        public virtual void UpdateButtonsPanel()
        {
            // The last-page test comes first, so with a single page, index 0 shows the last-page
            // buttons, not the first-page ones.
            if (m_PageIdx == m_Pages.Length - 1)
            {
                // last page
                if (normalPageButtons)
                    normalPageButtons.SetActive(false);

                if (m_FirstPageButtons)
                    m_FirstPageButtons.SetActive(false);

                if (lastPageButtons)
                    lastPageButtons.SetActive(true);
            }
            else if (m_PageIdx == 0)
            {
                // first page
                if (normalPageButtons)
                    normalPageButtons.SetActive(false);

                if (m_FirstPageButtons)
                    m_FirstPageButtons.SetActive(true);

                if (lastPageButtons)
                    lastPageButtons.SetActive(false);
            }
            else
            {
                // normal page
                if (normalPageButtons)
                    normalPageButtons.SetActive(true);

                if (m_FirstPageButtons)
                    m_FirstPageButtons.SetActive(false);

                if (lastPageButtons)
                    lastPageButtons.SetActive(false);
            }
        }


        public virtual void ClickPreviousPage()
        {
            m_PageIdx--;
            // Clamping at 0 means pressing previous on the first page just re-activates it.
            m_PageIdx = Mathf.Clamp(m_PageIdx, 0, m_Pages.Length - 1);
            MakePageActive();
        }

        public virtual void ClickNextPage()
        {
            m_PageIdx++;
            // With 4 pages at index 3, next gives 4, which is clamped back to 3, so the last page
            // stays shown.
            m_PageIdx = Mathf.Clamp(m_PageIdx, 0, m_Pages.Length - 1);
            MakePageActive();
        }

        public virtual void ClickSkipPage()
        {
        }

        public virtual void ClickClose()
        {
            TriggerCloseEvent();
        }

        public virtual void ClickFinish()
        {
            // Pages are hidden before onFinish runs, so its listeners see the wizard already
            // cleared.
            DeactiveAll();
            TriggerFinishEvent();
        }

        public virtual void StartWizard()
        {
            // Unlike OnEnable, this refreshes the buttons at once instead of waiting for Update,
            // and it calls the SetupPages hook last, after the first page is shown.
            m_PageIdx = 0;
            MakePageActive();
            UpdateButtonsPanel();

            SetupPages();
        }

        public virtual void SetupPages()
        {
        }

        protected void TriggerCloseEvent()
        {
            try
            {
                // A throwing listener is logged through Debug.LogException, so the click that
                // raised it still returns normally.
                if (onClose != null)
                {
                    onClose.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void TriggerFinishEvent()
        {
            try
            {
                if (onFinish != null)
                {
                    onFinish.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
