/*
 * Thumbnail icon for a model or scene in the scene editor UI. Each frame, Update highlights the
 * icon when it matches ApplicationManager's selection and keeps the highlight centred. In
 * model-hangar mode the match is by ModelSetupData reference; otherwise it is by configModelId.
 * SetModelSetup binds a ModelSetupData, takes its reference id as sceneId, and loads the thumbnail
 * from LoadingManager's model thumbnail asset bundle. ClickIcon forwards the click to the scene
 * editor manager GUI and raises selected.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

using weldetro;
using weldetro.json;
using System.IO;

namespace weldetro {
	public class SceneEditorIcon : MonoBehaviour {

		[SerializeField]
		private int m_SceneId = 0;

		[SerializeField]
		private string m_SceneName = string.Empty;

		[SerializeField]
		private Image m_Thumb;

		[SerializeField]
		private Text m_SceneNameText;

		[SerializeField]
		private ModelSetupData m_ModelSetup;

		[SerializeField]
		private GameObject m_HighlightObject;

		[SerializeField]
		private Image m_HighlightImage;

		[SerializeField]
		private Color m_HighlightColor;

		[SerializeField]
		private Color m_NormalColor;

		[SerializeField]
		private int m_ConfigModelId = 0;

		[SerializeField]
		private bool m_IsModelHanger = false;

		[SerializeField]
		private bool m_IsEditPanel = false;

		[SerializeField]
		private bool m_IsSelectorPanel = false;

		[SerializeField]
		private string m_UserData = string.Empty;

		[SerializeField]
		private SceneEditorObjectData m_SceneEditorObjectData;

		[SerializeField]
		public event UnityEngine.Events.UnityAction<int> selected;

		public int sceneId { get { return m_SceneId; } set { m_SceneId = value; } }

		public string sceneName { get { return m_SceneName; } set { m_SceneName = value; } }

		public Image thumb { get { return m_Thumb; } set { m_Thumb = value; } }

		public Text sceneNameText { get { return m_SceneNameText; } set { m_SceneNameText = value; } }

		public ModelSetupData modelSetup { get { return m_ModelSetup; } }

		public int configModelId { get { return m_ConfigModelId; } set { m_ConfigModelId = value; } }

		public bool isModelHanger { get { return m_IsModelHanger; } set { m_IsModelHanger = value; } }

		public bool isEditPanel { get { return m_IsEditPanel; } set { m_IsEditPanel = value; } }

		public bool isSelectorPanel { get { return m_IsSelectorPanel; } set { m_IsSelectorPanel = value; } }

		public SceneEditorObjectData sceneEditorObjectData { get { return m_SceneEditorObjectData; } set { m_SceneEditorObjectData = value; } }

		public string userData { get { return m_UserData; } set { m_UserData = value; } }

		private void Update()
		{
			try {
				ApplicationManager am = ApplicationManager.instance;
				if (am) {
					// Hangar icons compare the ModelSetupData reference; other icons compare the
					// integer configured model id.
					if (isModelHanger) {
						if (am.selectedModelData == m_ModelSetup) {
							// With a highlight image, only its colour is swapped and the highlight
							// object is left alone; without one, the object itself is toggled, so
							// one of the two must be assigned.
							if (m_HighlightImage) {
								m_HighlightImage.color = m_HighlightColor;
							} else {
								m_HighlightObject.SetActive (true);
							}
						} else {
							if (m_HighlightImage) {
								m_HighlightImage.color = m_NormalColor;
							} else {
								m_HighlightObject.SetActive (false);
							}
						}
					} else {
						if (am.selectedModelId == configModelId) {
							if (m_HighlightImage) {
								m_HighlightImage.color = m_HighlightColor;
							} else {
								m_HighlightObject.SetActive (true);
							}
						} else {
							if (m_HighlightImage) {
								m_HighlightImage.color = m_NormalColor;
							} else {
								m_HighlightObject.SetActive (false);
							}
						}
					}
				}
				// Resets the local position each frame so an active highlight stays centred on the
				// icon.
				if (m_HighlightObject.activeInHierarchy) {
					RectTransform hrect = m_HighlightObject.GetComponent<RectTransform> ();
					if (hrect) {
						hrect.localPosition = Vector2.zero;
					}
				}
			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}

		public void SetModelSetup(ModelSetupData setup)
		{
			try {
				// A null setup leaves the icon unchanged.
				if (setup) {
					m_ModelSetup = setup;
					m_SceneId = m_ModelSetup.referenceId;
					// A separate try, so a failing thumbnail load is logged without skipping the
					// name label below.
					try {
						ApplicationManager am = ApplicationManager.instance;
						LoadingManager lm = LoadingManager.instance;

						string imageName = Path.GetFileName (m_ModelSetup.imageName);

						Sprite sprite = null;
						// imageName is tried first, and thumbResource only when that yields no
						// sprite; if neither loads, the thumbnail sprite is set to null.
						if (!string.IsNullOrEmpty (m_ModelSetup.imageName)) {
							AssetBundle thumbModelAssetBundle = lm.thumbsModelsAssetBundle;
							if (thumbModelAssetBundle) {
								sprite = thumbModelAssetBundle.LoadAsset<Sprite> (m_ModelSetup.imageName);
							}
						}

						if (!sprite && !string.IsNullOrEmpty (m_ModelSetup.thumbResource)) {
							AssetBundle thumbModelAssetBundle = lm.thumbsModelsAssetBundle;
							if (thumbModelAssetBundle) {
								sprite = thumbModelAssetBundle.LoadAsset<Sprite> (m_ModelSetup.thumbResource);
							}
						}

						if (m_Thumb) {
							m_Thumb.sprite = sprite;
						}
					}
					catch (Exception exc) {
						Debug.LogException (exc);
					}

					if (m_SceneNameText) {
						m_SceneNameText.text = m_ModelSetup.modelName;
					}
				}
			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}

		public void SetIconName(string modelName)
		{
			try {
				m_SceneNameText.text = modelName;
			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}
			
		/// <summary>
		/// Odin Inspector's Button attribute also draws this method as a clickable button in the
		/// inspector.
		/// </summary>
		[Button]
		public void ClickIcon()
		{
			try {
				UIManager uim = UIManager.instance;
				if (uim) {
					uim.sceneEditorManagerGUI.OnClick (this);
				}
				if (selected != null)
				{
					// Subscribers receive -1, not an id, on every click.
					selected (-1);
				}
			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}

	}
}
