/*
 * Records each racer's pose, chassis angles and up to four wheel rotations on every physics step
 * while record is set, and replays them frame by frame while play is set. AddRacers trims the
 * preallocated list to one slot per racer and collects each racer's Wheel-tagged and Chassis
 * children, which recording and playback index. ViewReplay, allowed only after the race is
 * completed, marks racers finished, ensures a ReplayCamera and starts playback. TimeTrialConfig
 * starts a time trial when its racer crosses the finish line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
	public class ReplayManager : MonoBehaviour 
	{
		public static ReplayManager instance = null;

        [HideInInspector]
        public bool record;
		[HideInInspector]
        public bool play;
		[HideInInspector]
        public int progress = 0;
		[HideInInspector]
        public int maxProgress = 0;
		[HideInInspector]
        public float replayPercent;

		/// <summary>
		/// Frames advanced per physics step: 1 is normal, 0 is paused, other values come from
		/// AdjustSpeed.
		/// </summary>
		int speed = 1;

		[Serializable]
		public class RacerPositions
		{
			public Vector3 pos;
			public Quaternion rot;
			public Vector3 chassisRot;

			public RacerPositions(Vector3 newPos, Quaternion newRot, Vector3 newChassisRot)
			{
				pos = newPos;
				rot = newRot;
				chassisRot = newChassisRot;
			}
		}

		[Serializable]
		public class WheelRotations
		{
			public Quaternion rot1;
			public Quaternion rot2;
			public Quaternion rot3;
			public Quaternion rot4;

			public WheelRotations(Quaternion q1, Quaternion q2, Quaternion q3, Quaternion q4)
			{
				rot1 = q1;
				rot2 = q2;
				rot3 = q3;
				rot4 = q4;
			}
		}

		[Serializable]
		public class Racers
		{
			public Transform racer;
			public Transform motorbikeChassis;
			public List<RacerPositions> racerPosition = new List<RacerPositions>();
			public List<WheelRotations> wheelRotations = new List<WheelRotations>();
			public List<Transform> vehicleWheels = new List<Transform>();
		}

		[HideInInspector]
		public List<Racers> racers = new List<Racers>(new Racers[100]);

		void Awake()
		{
			instance = this;
		}

		void FixedUpdate()
		{
			if (record)
			{
				for (int i = 0; i < racers.Count; i++)
				{
                    // Without a chassis a zero vector is stored, so every frame keeps the same
                    // layout.
                    if (!racers[i].motorbikeChassis) racers[i].racerPosition.Add(new RacerPositions(racers[i].racer.position, racers[i].racer.rotation, Vector3.zero));
                    else racers[i].racerPosition.Add(new RacerPositions(racers[i].racer.position, racers[i].racer.rotation, racers[i].motorbikeChassis.localEulerAngles));
					
					// The first two wheels are read directly; the third and fourth are read in try
					// blocks, so a two-wheeled vehicle stores default quaternions there.
					if (racers[i].vehicleWheels.Count > 0)
					{
						Quaternion rot1 = racers[i].vehicleWheels[0].rotation;
						Quaternion rot2 = racers[i].vehicleWheels[1].rotation;
						Quaternion rot3 = new Quaternion();
						try { rot3 = racers[i].vehicleWheels[2].rotation; } catch { }
						Quaternion rot4 = new Quaternion();
						try { rot4 = racers[i].vehicleWheels[3].rotation; } catch { }

						racers[i].wheelRotations.Add(new WheelRotations(rot1, rot2, rot3, rot4));
					}
				}
			}

			if (play) Playback();
		}

		void Playback()
		{
			progress += speed;

			// Near the start the speed is forced back to 1, since AdjustSpeed(1) keeps 1 or
			// replaces any other value such as 0 or a negative step.
			if (progress <= 2) AdjustSpeed(1);

			replayPercent = (float)progress / (float)maxProgress;

			for (int i = 0; i < racers.Count; i++)
			{
				// The first racer's recording length bounds every racer; once the last frame is
				// reached, playback starts over from frame 0.
				if (progress < racers[0].racerPosition.Count - 1)
				{
					racers[i].racer.GetComponent<Rigidbody>().MovePosition(racers[i].racerPosition[progress].pos);
					racers[i].racer.rotation = racers[i].racerPosition[progress].rot;

					if (racers[i].vehicleWheels.Count > 0)
					{
						racers[i].vehicleWheels[0].rotation = racers[i].wheelRotations[progress].rot1;
						racers[i].vehicleWheels[1].rotation = racers[i].wheelRotations[progress].rot2;
						try { racers[i].vehicleWheels[2].rotation = racers[i].wheelRotations[progress].rot3; } catch {}
						try { racers[i].vehicleWheels[3].rotation = racers[i].wheelRotations[progress].rot4; } catch {}
					}

                    if (racers[i].motorbikeChassis)
                    {
                        racers[i].motorbikeChassis.localEulerAngles = racers[i].racerPosition[progress].chassisRot;
                    }
				}
				else RestartReplay();
			}
		}

		public void AddRacers(Statistics[] allRacers)
		{
			// With 8 racers, 92 of the 100 preallocated slots are removed, so indices match
			// allRacers.
			racers.RemoveRange(allRacers.Length, racers.Count - allRacers.Length);

			for (int i = 0; i < racers.Count; i++)
			{
				racers[i].racer = allRacers[i].transform;
				Transform[] racerTransforms = racers[i].racer.GetComponentsInChildren<Transform>();
				foreach (Transform racerTransform in racerTransforms)
				{
					if (racerTransform.CompareTag("Wheel")) racers[i].vehicleWheels.Add(racerTransform);
					// Only a child named exactly Chassis is treated as the motorbike chassis whose
					// local angles are recorded.
					if (racerTransform.name == "Chassis") racers[i].motorbikeChassis = racerTransform;
				}

				if (racers[i].vehicleWheels.Count == 0) Debug.LogWarning("No wheels were found in one or more racers! Please tag your wheel transforms 'Wheel' or reconfigure your racer vehicles for replays to work properly.");
			}
		}

		public void ViewReplay()
		{
			if (!RaceManager.instance.raceCompleted) return;

			maxProgress = GetMaxProgress();

			for (int i = 0; i < racers.Count; i++)
			{
				if (racers[i].racer.GetComponent<Statistics>())
				{
					// Every racer with Statistics is marked finished, and disabling racer
					// components is deferred 0.1 s with Invoke.
					if (!racers[i].racer.GetComponent<Statistics>().finishedRace) racers[i].racer.GetComponent<Statistics>().finishedRace = true;
					if (racers[i].racer.GetComponent<Statistics>().finishedRace) Invoke("DisableRacerComponents", 0.1f);
				}
			}

			// A ReplayCamera is added to the PlayerCamera's object when none exists; its Start
			// then disables PlayerCamera there.
			if (!FindObjectOfType(typeof(ReplayCamera)))
			{
				if (FindObjectOfType(typeof(PlayerCamera)) is PlayerCamera)
                {
                    PlayerCamera cam = FindObjectOfType(typeof(PlayerCamera)) as PlayerCamera;
                    cam.gameObject.AddComponent<ReplayCamera>();
                }
                else Debug.LogError("Could not add a replay camera! Please ensure that you have an active PlayerCamera in your scene.");
			}

			RaceManager.instance.viewingReplay = true;

            UIManager.instance.StartCoroutine("ScreenFadeOut", 5.0f);
            RaceUI.instance.HandlePanelActivation();

            play = true;
		}

		public void AdjustSpeed(int s)
		{
			// Choosing the current speed again returns to 1, e.g. 2x pressed twice goes 1, 2, 1.
			if (speed == s) speed = 1;
			else speed = s;
		}

		public void PauseReplay()
		{
			// Toggles between 0 and 1 only while viewing a replay, so resuming always plays at
			// normal speed.
			if (RaceManager.instance.viewingReplay) speed = speed > 0 || speed < 0 ? 0 : 1;
		}

		public void ExitReplay()
		{
			RaceManager.instance.viewingReplay = false;
			RaceUI.instance.HandlePanelActivation();
		}

		void RestartReplay()
		{
			UIManager.instance.StartCoroutine("ScreenFadeOut", 5.0f);
			progress = 0;
		}

		int GetMaxProgress()
		{
			return racers[0].racerPosition.Count;
		}

		void DisableRacerComponents()
		{
			for (int i = 0; i < racers.Count; i++)
			{
				RaceManager.instance.DisableRacerComponents(racers[i].racer.gameObject);
			}
		}
	}

	public class TimeTrialConfig : MonoBehaviour 
	{
		/// <summary>
		/// Statistics is put into AI mode, then whichever car or motorbike controller exists is
		/// made controllable.
		/// </summary>
		void Start() 
		{
			GetComponent<Statistics>().AIMode();

			if (GetComponent<Car_Controller>()) GetComponent<Car_Controller>().controllable = true;
			if (GetComponent<Motorbike_Controller>()) GetComponent<Motorbike_Controller>().controllable = true;
		}

		void OnTriggerEnter(Collider other) 
		{
			if (other.tag == "FinishLine") StartCoroutine(StartTimeTrial());
		}

		/// <summary>
		/// Shows GO!, starts the race and, if ghosts are enabled, adds a recording GhostVehicle
		/// once. After one second the text is cleared and this component removes itself, so later
		/// finish crossings do not restart the trial.
		/// </summary>
		System.Collections.IEnumerator StartTimeTrial()
		{
			RaceUI.instance.countdown.text = "GO!";
			SoundManager.instance.PlaySound("start", true);
			RaceManager.instance.StartRace();

			if (RaceManager.instance.enableGhostVehicle)
			{
				if (!GetComponent<GhostVehicle>())
				{
					gameObject.AddComponent<GhostVehicle>();
					GetComponent<GhostVehicle>().record = true;
				}
			}
			
			yield return new WaitForSeconds(1);
			RaceUI.instance.countdown.text = string.Empty;
			Destroy(this);
		}
	}
}
