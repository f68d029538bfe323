/*
 * MonoBehaviour whose Start and Update hooks are both empty.
 */
using UnityEngine;

namespace weldetro
{
public class CloseButton : MonoBehaviour
{
    void Start()
    {
	
    }
    void Update()
    {
	
    }
}
}
