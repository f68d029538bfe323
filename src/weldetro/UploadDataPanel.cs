using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Base of the upload panels UploadModelPanel and UploadScenePanel, which add nothing; no member
	/// of it is used.
	/// </summary>
	public class UploadDataPanel : MonoBehaviour
	{
	}
}
