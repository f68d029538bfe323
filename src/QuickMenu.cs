/*
 * Two components drive a hover caption: each QuickMenuButton, on pointer enter, writes its own
 * m_Text into the QuickMenu on its direct parent, and on pointer exit writes "Home Menu" back.
 * QuickMenu holds the caption Text, keeps itself across scene loads when it is a root object, and
 * calls Reset on enable and after level loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

[ExecuteInEditMode()]
public class QuickMenu : MonoBehaviour 
{
	//Sub Menu UI object references
	public Text m_MenuText = null;
	public GameObject m_HomeButton = null;
	public Vector2 m_Position = new Vector2 (0.0f, 0.0f);
	public Vector2I m_PixelPosition = new Vector2I (0, 0);

	//
	// Properties
	//

	public GameObject homeButton
	{
		get
		{
			return m_HomeButton;
		}
		set
		{
			m_HomeButton = value;
		}
	}



	//Call this whenever the state of the UI changes
	public void Reset() 
	{
	}
	public void OnLevelWasLoaded(int level)
	{
		try
		{
		  Reset();
		}
		catch(System.Exception ex)
		{
		  Debug.Log(ex.Message);
		}
	}
	public void SetText(string text)
	{
		m_MenuText.text=text;
	}
	//
	// MonoBehaviour functions
	//

	void Awake()
	{
	}
	// Use this for initialization
	void Start ()
	{
		// ExecuteInEditMode makes Start run in the editor too, so this check keeps
		// DontDestroyOnLoad to play mode.
		if(Application.isPlaying)
		{
			// DontDestroyOnLoad applies only to root objects, so a nested menu is left to be
			// destroyed with its scene.
			if (transform.parent == null)
			{
				DontDestroyOnLoad(this);
			}
		}
	}

	public void QuickMenuEnter1()
	{
		// Each of the six QuickMenuEnter handlers writes the same caption.
		m_MenuText.text="Virtual Transmitter";
	}
	public void QuickMenuEnter2()
	{
		m_MenuText.text="Virtual Transmitter";
	}
	public void QuickMenuEnter3()
	{
		m_MenuText.text="Virtual Transmitter";
	}
	public void QuickMenuEnter4()
	{
		m_MenuText.text="Virtual Transmitter";
	} 
	public void QuickMenuEnter5()
	{
		m_MenuText.text="Virtual Transmitter";
	}
	public void QuickMenuEnter6()
	{
		m_MenuText.text="Virtual Transmitter";
	}
	//Called when the user activates/unactivates the component.
	void OnEnable()
	{
		Reset ();	
	}
}
public class QuickMenuButton : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
	//Sub Menu UI object references
	public string m_Text=string.Empty;

	//
	// EventSystems.IPointerEnterHandler
	//
	public void OnPointerEnter(PointerEventData eventData)
	{
		Transform parentTransform=this.gameObject.transform.parent;
		if (parentTransform)
		{
			// Only the immediate parent is searched; a button nested deeper, or with no parent,
			// changes nothing.
			QuickMenu quickMenu=	parentTransform.gameObject.GetComponent<QuickMenu>(); 
			if (quickMenu)
			{
				quickMenu.SetText(m_Text);
			}
		}
	}
	public 	void OnPointerExit (PointerEventData eventData)
	{

		Transform parentTransform=this.gameObject.transform.parent;
		if (parentTransform)
		{
			QuickMenu quickMenu=	parentTransform.gameObject.GetComponent<QuickMenu>(); 
			if (quickMenu)
			{
				quickMenu.SetText("Home Menu");
			}
		}
	}

}
