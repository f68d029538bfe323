/*
 * Records a frame sequence by saving one screenshot per frame while capture is on. Awake stores
 * the component in a static instance and keeps it across scene loads. StartCapture and StopCapture
 * both clear the counter and flags before setting the capture state, and LateUpdate writes a
 * numbered PNG under the documents Temp folder and then advances the counter.
 */
using UnityEngine;

namespace weldetro
{
    public class WeldetroVideoManager : MonoBehaviour
    {
        public int m_FrameCount;
        public bool m_IsCapturing;
        public bool m_CaptureFrame;
        private static WeldetroVideoManager _instance;
        public int frameCount { get { return m_FrameCount; } set { m_FrameCount = value; } }
        public bool isCapturing { get { return m_IsCapturing; } set { m_IsCapturing = value; } }
        public bool captureFrame { get { return m_CaptureFrame; } set { m_CaptureFrame = value; } }
        public static WeldetroVideoManager instance
        {
            get
            {
                return _instance;
            }
        }

        private void Awake()
        {
            // Each Awake overwrites the static, so the most recently woken manager is the one
            // returned.
            _instance = this;
            DontDestroyOnLoad(this);
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        void LateUpdate()
        {
            if (m_IsCapturing)
            {
                // Numbers are not zero padded: frame 12 is written as VideoCapture12.png.
                string filePath = ApplicationManager.instance.pathData.mydocumentsPath + @"/Temp/VideoCapture" + m_FrameCount.ToString() + ".png";
                ScreenCapture.CaptureScreenshot(filePath);
                ++m_FrameCount;
                m_CaptureFrame = false;
            }
        }

        /// <summary>
        /// Unity also calls Reset in the editor when the component is added or reset.
        /// </summary>
        void Reset()
        {
            m_FrameCount = 0;
            m_IsCapturing = false;
            m_CaptureFrame = false;
        }
        public void StartCapture()
        {
            Reset();
            isCapturing = true;
        }

        public void StopCapture()
        {
            // Because Reset runs first, the frame counter is back at 0 after stopping.
            Reset();
            isCapturing = false;
        }
    }
}
