/*
 * Subclasses MaterialUI's TabView without adding or overriding anything.
 */
using UnityEngine;

using MaterialUI;
using UnityEngine.UI;



namespace weldetro
{
    public class WeldetroTabView : TabView
    {
    }

}// namespace weldetro
