/*
 * Dialog with a serialized list of name–text pairs that, each Update after the base update, calls
 * dialog.Hide() whenever the model controller's avatar exists and is not a plane model.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using weldetro.json;

namespace weldetro
{
	public class CGModeInfo : UIDialog
	{
		[SerializeField]
		private List<NameTextPair> m_Texts = new List<NameTextPair>();

		public List<NameTextPair> texts
		{
			get { return m_Texts; }
			set { m_Texts = value; }
		}

		public override void Start()
		{
			base.Start();
		}

		public override void Update()
		{
			base.Update();

			ApplicationManager app = ApplicationManager.instance;

			ModelController modelController = app.modelController;
			if(modelController)
			{
				Model modelAvatar = modelController.modelAvatar;
				if(modelAvatar)
				{
					// A missing controller or avatar leaves the dialog untouched.
					if(modelAvatar.modelType != Model.ModelType.E_MODEL_TYPE_PLANE)
					{
						dialog.Hide();
					}
				}
			}
		}
	}
}
