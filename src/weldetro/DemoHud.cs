/*
 * Shows the demo flight time as minutes and seconds, refreshing the text at most twice a second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class DemoHud : UIDialog
	{
		[SerializeField] private Text					m_TimeText;

		[SerializeField] private float					m_NextTimeUpdate;

		// Use this for initialization
		public override void Start ()
		{
			base.Start();
		}
		
		// Update is called once per frame
		public override void Update ()
		{
			base.Update();

			DemoManager demo = DemoManager.instance;
			if(m_TimeText)
			{
				if(m_NextTimeUpdate < Time.time)
				{
					TimeSpan time = TimeSpan.FromSeconds(demo.flightTime);
					// Only format slots 1 and 2 are used, so 125 seconds shows as "02m:05s".
					string str = string.Format("{1:D2}m:{2:D2}s",
					                           time.Hours, 
					                           time.Minutes, 
					                           time.Seconds, 
					                           time.Milliseconds);
					m_TimeText.text = "Demo Time: "+str;
					// Throttles the next refresh to half a second from now.
					m_NextTimeUpdate = Time.time + 0.5f;
				}
			}
		}
	}
}
