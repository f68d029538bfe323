using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Has no members of its own; all behaviour comes from UIDialog. QuickFlybarless holds one but
	/// never reads it.
	/// </summary>
	public class FlybarlessDialog : UIDialog
	{
	}
}
