using UnityEngine;

namespace UITool
{
	/*
	 * game rule element , just manager the PlayerPrefs ,
	 * all the element you wand to save must give a id ,
	 * use PlayerPref save to key "RuleElem_" + id + "_x" ,  "RuleElem_" + id + "_y" ,
	 * "RuleElem_" + id + "_width" , "RuleElem_" + id + "_height" 
	 * change these value if you'd like to change the element rect
	 */
	public class GameRuleElem : MonoBehaviour {

		// rule element id
		public string id;

		[SerializeField]
		protected Canvas canvas;
		
		void Start () {
			// Only the x key is checked; a missing y, width or height reads as 0.
			if( PlayerPrefs.HasKey("RuleElem_" + id + "_x") )
			{
				Rect srcRect = new Rect(
					PlayerPrefs.GetFloat("RuleElem_" + id + "_x"),
					PlayerPrefs.GetFloat("RuleElem_" + id + "_y"),
					PlayerPrefs.GetFloat("RuleElem_" + id + "_width"),
					PlayerPrefs.GetFloat("RuleElem_" + id + "_height")
					);
				// Height is scaled by the aspect ratio: on 1920x1080 the factor is about 1.78, so
				// 0.3 becomes about 0.53.
				srcRect.height *= 1.0f * Screen.width / Screen.height;
				UIScreenTool.ScreenToUIRect(canvas, srcRect, GetComponent<RectTransform>(), true);
			}
		}
		
		// Update is called once per frame
		void Update () {
			
		}
	}
}
