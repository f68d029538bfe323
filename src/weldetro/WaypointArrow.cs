/*
 * Points a scene object named WaypointArrow toward the player's current path node. It hides the
 * arrow once the player has finished or been knocked out, its camera is off or a replay is
 * showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace weldetro
{
	public class WaypointArrow : MonoBehaviour
	{
		Statistics _stats;
        Transform waypointArrow;
		public float rotateSpeed = 2.0f;

		void Start()
		{
			_stats = GetComponent<Statistics>();

			if (GameObject.Find("WaypointArrow")) waypointArrow = GameObject.Find("WaypointArrow").transform;
		}

		void Update ()
		{
			if (!waypointArrow || gameObject.tag != "Player" || _stats.path.Count <= 0) return;

            if (!_stats.finishedRace && !_stats.knockedOut && waypointArrow.transform.root.GetComponent<Camera>().enabled && !RaceManager.instance.viewingReplay)
            {
                waypointArrow.gameObject.SetActive(true);
                
                Vector3 relativePos = _stats.path[_stats.currentNodeNumber].transform.position - waypointArrow.position;
                // Flattening y keeps the arrow level, so it yaws but never tilts toward nodes
                // above or below.
                relativePos.y = 0;
                Quaternion rotation = Quaternion.LookRotation(relativePos);
                waypointArrow.rotation = Quaternion.Slerp(waypointArrow.rotation, rotation, Time.deltaTime * rotateSpeed);
            }
            else
            {
                waypointArrow.gameObject.SetActive(false);
            }
		}
	}
}
