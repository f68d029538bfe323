/*
 * Empty MonoBehaviour shell whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class SessionStatsDialog : MonoBehaviour 
{
	void Start () 
	{
	}
	
	void Update () 
	{
	}
}
