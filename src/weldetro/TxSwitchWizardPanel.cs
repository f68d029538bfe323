/*
 * Drives one wizard sub-page that shows exactly one of several label texts, picked by the current
 * Page value, and tracks which switch position (Buttons) is selected. OnEnable resets to the first
 * channel page. PrevFunction and NextFunction step the inherited pageIndex by one, then UpdatePage
 * maps index 0, 1 or 2 to the matching channel page and button before SetupPages toggles the
 * labels. Channel data in simChannelValue is read through its subFunctions list, indexed by button
 * value, and its cmap entries steer button stepping and the page UpdateSetupPage picks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class TxSwitchWizardPanel : PRIBETRO.FBSubWizardPage
    {
        // -------------------------------------------
        // Pages
        // -------------------------------------------
        public enum Page
        {
            /// <summary>
            /// The channel pages take values 0 to 2, the same numbers as the pageIndex cases in
            /// UpdatePage and the subFunctions indices.
            /// </summary>
            ChannelNormal = 0,
            ChannelIdleUp,
            ChannelThrottleHold,

            /// <summary>
            /// The explicit 3 places the plain pages after the channel pages, which makes None
            /// equal 6, a value SetupPages has no case for, so it leaves every label as it was.
            /// </summary>
            Normal = 3,
            IdleUp,
            ThrottleHold,

            None

        };

        // -------------------------------------------
        // Buttons
        // -------------------------------------------
        public enum Buttons
        {
            /// <summary>
            /// Values 0 to 2 double as indices into simChannelValue.subFunctions, and None (3) is
            /// the bound checked before stepping.
            /// </summary>
            Normal = 0,
            IdleUp,
            ThrottleHold,

            None
        };

        // -------------------------------------------
        // Restricted from the inspector
        // -------------------------------------------

        [SerializeField]
        private TxWizardDialog m_TxWizardDialog;
        [SerializeField]
        private Text m_GyroText;
        [SerializeField]
        private Text m_NormalButtonText;
        [SerializeField]
        private Text m_IdleUpText;
        [SerializeField]
        private Text m_ThrottleHoldText;
        [SerializeField]
        private Text m_ChannelNormalText;
        [SerializeField]
        private Text m_ChannelIdleUpText;
        [SerializeField]
        private Text m_ChannelThrottleHoldText;
        /// <summary>
        /// Channel data whose subFunctions entries are compared against a cmap of -1 when stepping
        /// buttons or choosing a page.
        /// </summary>
        [SerializeField]
        private json.channel_object m_SimChannelValue = null;
        [SerializeField]
        private bool m_IsSwitch = true;

        // -------------------------------------------

        [SerializeField]
        private Buttons m_CurrentButton = Buttons.None;

        /// <summary>
        /// Only SetupPages turns this value into label visibility, so changing it without calling
        /// SetupPages leaves the display as before.
        /// </summary>
        [SerializeField]
        private Page m_Page = Page.None;

        // -------------------------------------------

        public json.channel_object simChannelValue { get { return m_SimChannelValue; } set { m_SimChannelValue = value; } }
        public Buttons currentButton { get { return m_CurrentButton; } set { m_CurrentButton = value; } }

        // -------------------------------------------

        private void SetupPages()
        {
            // Each handled case activates exactly one label and hides the rest, and the gyro label
            // is hidden on every one of them.
            switch (m_Page)
            {
                case Page.Normal:
                    m_GyroText.gameObject.SetActive(false);
                    m_NormalButtonText.gameObject.SetActive(true);
                    m_IdleUpText.gameObject.SetActive(false);
                    m_ThrottleHoldText.gameObject.SetActive(false);

                    m_ChannelNormalText.gameObject.SetActive(false);
                    m_ChannelIdleUpText.gameObject.SetActive(false);
                    m_ChannelThrottleHoldText.gameObject.SetActive(false);
                    break;
                case Page.IdleUp:
                    m_GyroText.gameObject.SetActive(false);
                    m_NormalButtonText.gameObject.SetActive(false);
                    m_IdleUpText.gameObject.SetActive(true);
                    m_ThrottleHoldText.gameObject.SetActive(false);

                    m_ChannelNormalText.gameObject.SetActive(false);
                    m_ChannelIdleUpText.gameObject.SetActive(false);
                    m_ChannelThrottleHoldText.gameObject.SetActive(false);
                    break;
                case Page.ThrottleHold:
                    m_GyroText.gameObject.SetActive(false);
                    m_NormalButtonText.gameObject.SetActive(false);
                    m_IdleUpText.gameObject.SetActive(false);
                    m_ThrottleHoldText.gameObject.SetActive(true);

                    m_ChannelNormalText.gameObject.SetActive(false);
                    m_ChannelIdleUpText.gameObject.SetActive(false);
                    m_ChannelThrottleHoldText.gameObject.SetActive(false);
                    break;
                case Page.ChannelNormal:
                    m_GyroText.gameObject.SetActive(false);
                    m_NormalButtonText.gameObject.SetActive(false);
                    m_IdleUpText.gameObject.SetActive(false);
                    m_ThrottleHoldText.gameObject.SetActive(false);

                    m_ChannelNormalText.gameObject.SetActive(true);
                    m_ChannelIdleUpText.gameObject.SetActive(false);
                    m_ChannelThrottleHoldText.gameObject.SetActive(false);
                    break;
                case Page.ChannelIdleUp:
                    m_GyroText.gameObject.SetActive(false);
                    m_NormalButtonText.gameObject.SetActive(false);
                    m_IdleUpText.gameObject.SetActive(false);
                    m_ThrottleHoldText.gameObject.SetActive(false);

                    m_ChannelNormalText.gameObject.SetActive(false);
                    m_ChannelIdleUpText.gameObject.SetActive(true);
                    m_ChannelThrottleHoldText.gameObject.SetActive(false);
                    break;
                case Page.ChannelThrottleHold:
                    m_GyroText.gameObject.SetActive(false);
                    m_NormalButtonText.gameObject.SetActive(false);
                    m_IdleUpText.gameObject.SetActive(false);
                    m_ThrottleHoldText.gameObject.SetActive(false);

                    m_ChannelNormalText.gameObject.SetActive(false);
                    m_ChannelIdleUpText.gameObject.SetActive(false);
                    m_ChannelThrottleHoldText.gameObject.SetActive(true);
                    break;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Reset on every enable so the panel opens on the first channel page with the Normal
            // position, wherever it was left.
            m_Page = Page.ChannelNormal;
            m_CurrentButton = Buttons.Normal;
            SetupPages();
        }

        public void PrevFunction()
        {
            // On the first page the button is forced back to Normal, so the lookup below reads
            // subFunctions at index 0.
            if (pageIndex == 0)
            {
                m_CurrentButton = Buttons.Normal;
            }

            // pageIndex belongs to the base page and is not clamped here, so stepping below 0 or
            // above 2 leaves UpdatePage with no matching case and the page unchanged.
            pageIndex = pageIndex - 1;
            var subfn = simChannelValue.subFunctions[(int)m_CurrentButton];
            // Example: on IdleUp (1) with subFunctions[1].cmap equal to 5, the button advances to
            // ThrottleHold (2).
            if (currentButton < Buttons.None && subfn.cmap != -1)
                m_CurrentButton += 1;

            // UpdatePage reassigns the button from pageIndex for indices 0 to 2, so the advance
            // above only remains when pageIndex is outside that range.
            UpdatePage();
        }

        public void NextFunction()
        {
            if (pageIndex == 0)
            {
                m_CurrentButton = Buttons.Normal;
            }

            // Going from index 0 to 1 here ends, through UpdatePage, on ChannelIdleUp with button
            // IdleUp.
            pageIndex = pageIndex + 1;
            var subfn = simChannelValue.subFunctions[(int)m_CurrentButton];
            if (currentButton < Buttons.None && subfn.cmap != -1)
                m_CurrentButton += 1;

            UpdatePage();
        }

        private void UpdatePage()
        {
            // Index n selects channel page n and button n, keeping both fields in step with
            // pageIndex.
            switch (pageIndex)
            {
                case 0:
                    m_Page = Page.ChannelNormal;
                    m_CurrentButton = Buttons.Normal;
                    SetupPages();
                    break;
                case 1:
                    m_Page = Page.ChannelIdleUp;
                    m_CurrentButton = Buttons.IdleUp;
                    SetupPages();
                    break;
                case 2:
                    m_Page = Page.ChannelThrottleHold;
                    m_CurrentButton = Buttons.ThrottleHold;
                    SetupPages();
                    break;
            }
        }

        /// <summary>
        /// Picks the first channel page, checking subFunctions 0, 1, 2 in order, whose cmap is not
        /// -1; with no channel data or all three at -1 the page stays as it is.
        /// </summary>
        private void UpdateSetupPage()
        {
            if(m_SimChannelValue != null)
            {
                if(simChannelValue.subFunctions[0].cmap != -1)
                {
                    // SetupPages runs only when the page actually changes.
                    if (m_Page != Page.ChannelNormal)
                    {
                        m_Page = Page.ChannelNormal;
                        SetupPages();
                    }
                }
                else if(simChannelValue.subFunctions[1].cmap != -1)
                {
                    if (m_Page != Page.ChannelIdleUp)
                    {
                        m_Page = Page.ChannelIdleUp;
                        SetupPages();
                    }
                }
                else if (simChannelValue.subFunctions[2].cmap != -1)
                {
                    if (m_Page != Page.ChannelThrottleHold)
                    {
                        m_Page = Page.ChannelThrottleHold;
                        SetupPages();
                    }
                }
            }
        }
        private void Update()
        {

        }
    }
}
