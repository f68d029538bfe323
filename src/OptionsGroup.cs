/*
 * MonoBehaviour whose Start and Update hooks both have empty bodies.
 */
using UnityEngine;

public class OptionsGroup : MonoBehaviour
{
    
	void Start()
	{

	}
	void Update()
	{

	}
}
