using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace weldetro
{
	/// <summary>
	/// Mutes all audio events while a model or scene is loading or a fullscreen menu is open. It
	/// unmutes when a scene unloads, when the UI becomes ready with no fullscreen dialog shown, or
	/// when the menu closes. Handlers are attached to UIManager and ApplicationManager static
	/// events in Start, and OnDestroy detaches the UIManager ones. It also holds the MP3 player,
	/// bank loader and runtime manager for other code to reach through instance.
	/// </summary>
	public class WeldetroSoundManager : MonoBehaviour {

		[SerializeField] private MP3Player m_MP3Player;
		[SerializeField] private WeldetroStudioBankLoader m_BankLoader;
		[SerializeField] private WeldetroRuntimeManager m_RuntimeManager;

		private static WeldetroSoundManager _instance = null;

		public MP3Player mp3Player {
			get { return m_MP3Player; }
			set { m_MP3Player = value; }
		}

		public WeldetroStudioBankLoader bankLoader {
			get { return m_BankLoader; }
			set { m_BankLoader = value; }
		}

		public WeldetroRuntimeManager runtimeManager {
			get { return m_RuntimeManager; }
			set { m_RuntimeManager = value; }
		}

		public static WeldetroSoundManager instance {
			get
			{
				if (_instance == null)
				{
					// Covers access before this object's Awake has run by searching the loaded
					// scene objects.
					_instance = GameObject.FindObjectOfType<WeldetroSoundManager>();
				}

				return _instance;
			}
		}

		// Use this for initialization
		void Awake () {

			_instance = this;
		}

		// Use this for initialization
		void Start () {

			UIManager.enterFullscreenMenu += OnEnterFullscreen;
			UIManager.leaveFullscreenMenu += OnLeaveFullscreen;

			ApplicationManager.modelReady += ModelReady;
			ApplicationManager.sceneReady += SceneReady;
			ApplicationManager.uiReady += UiReady;
			ApplicationManager.sceneUnloaded += SceneUnload;
		}

		void OnDestroy() {

			UIManager.enterFullscreenMenu -= OnEnterFullscreen;
			UIManager.leaveFullscreenMenu -= OnLeaveFullscreen;
		}
		
		// Update is called once per frame
		void Update () {

			ApplicationManager app = ApplicationManager.instance;

			// Checked every frame, so muting is reapplied for the whole load; unmuting comes only
			// from the event handlers.
			if( (app.isModelLoading == true) || (app.isSceneLoading == true) )
			{
				WeldetroRuntimeManager.MuteAllEvents(true);
			}
		}

		public void SceneUnload( UnityEngine.SceneManagement.Scene scene ) {

			WeldetroRuntimeManager.MuteAllEvents(false);
		}

		public void SceneReady( Scene scene, LoadSceneMode mode ) {

			
		}

		public void ModelReady( int val ) {

		}

		public void UiReady( int val ) {

			UIManager ui  = UIManager.instance;

			// While a fullscreen dialog is still shown, audio stays muted until OnLeaveFullscreen
			// unmutes it.
			if(ui.isFullscreenDialogDisplayed == false) {

				WeldetroRuntimeManager.MuteAllEvents(false);
			}
		}

		public void OnEnterFullscreen() {

			WeldetroRuntimeManager.MuteAllEvents(true);
		}

		public void OnLeaveFullscreen() {

			WeldetroRuntimeManager.MuteAllEvents(false);
		}
	}
}
