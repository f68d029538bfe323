/*
 * Uses VtxPanel's loading and saving unchanged, adding no members.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;

namespace weldetro
{
	public class VtxMixesPanel : VtxPanel
	{
	}
}
