using UnityEngine;
using weldetro;
using weldetro.json;

namespace weldetro 
{
	/// <summary>
	///  Top level script for the Component Configuration Dialog
	/// </summary>
	public class ComponentConfiguration : UIDialog
	{
		public ComponentConfiguration() {}

		/// <summary>
		/// Initialise
		/// </summary>
		public override void Start() {}

		/// <summary>
		/// Update called every frame
		/// </summary>
		public override void Update()
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			UIManager uiMgr = UIManager.instance;

			// hide if fullscreen dialog displayed
			if(uiMgr.isFullscreenDialogDisplayed)
				dialog.Hide();
            
		}
	}
}
