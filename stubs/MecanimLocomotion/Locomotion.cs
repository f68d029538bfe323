// Stand-in for Locomotion, the helper of Unity's Mecanim locomotion sample kit that turns a walking speed and a turn angle into Animator parameters (sample kit not in this repository).
using UnityEngine;

public class Locomotion
{
	public Locomotion(Animator animator)
	{
	}

	// The Animator stand-in plays no animation and has no parameters, so speed and direction (degrees) drive nothing here.
	public void Do(float speed, float direction)
	{
	}
}
