/*
 * A MonoBehaviour with empty Start and Update and no other members.
 */
using UnityEngine;
namespace weldetro{
public class ButtonSelectionButton:MonoBehaviour
{
	private void Start()
	{
		
	}

	private void Update()
	{
		
	}
}
}
