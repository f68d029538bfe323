/*
 * Each frame, sets the camera viewport to the screen area this object's RectTransform covers on
 * the canvas.
 */
using UnityEngine;

namespace UITool
{
	public class ViewOnRect : MonoBehaviour {

		[SerializeField]
		public new Camera camera;

		[SerializeField]
		public Canvas canvas;

		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
			camera.rect = UIScreenTool.UIToScreenRect(canvas, GetComponent<RectTransform>());
		}
	}	
}
