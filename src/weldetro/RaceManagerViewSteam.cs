/*
 * Declares a MonoBehaviour whose Start and Update methods do nothing.
 */
using UnityEngine;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class RaceManagerViewSteam : MonoBehaviour
	{
        private void Start()
        {
        }

        private void Update()
        {
        }
	}
}
