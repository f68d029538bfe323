/*
 * Declares a panel type that adds nothing to VtxPanel.
 */
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro.json;

namespace weldetro
{
    public class VtxFlapsPanel : VtxPanel
    {
    }
}
