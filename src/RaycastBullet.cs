using UnityEngine;

// raycast faster moving simple projectiles - no need for bullet physics gun... Works on our back-end since sceneryobjects have triggers.

public class RaycastBullet : MonoBehaviour
{
	[SerializeField]private	Collider		m_BulletCollider;
	[SerializeField]private Vector3 		m_StartPosition = Vector3.zero;
	/// <summary>
	/// -1 sets all bits, so every layer is tested by default.
	/// </summary>
	[SerializeField]private	LayerMask		m_LayerMask = -1;

	// Use this for initialization
	void Start()
	{
		// The first FixedUpdate sweeps from this spawn point to the current position.
		m_StartPosition = gameObject.transform.position;
	}
	
	// Update is called once per frame
	void FixedUpdate()
	{
		Vector3	pos = gameObject.transform.position;
		Vector3 diff = pos - m_StartPosition;
		float mag = diff.magnitude;

		// When the bullet has not moved, mag is 0 and dir is zero, so no hit is reported.
		Vector3 dir = diff.normalized;

		RaycastHit		hit;
		// Triggers are ignored, so only solid colliders stop the sweep.
		if ( Physics.Raycast( new Ray() { origin = m_StartPosition, direction = dir }, out hit, mag, m_LayerMask.value, QueryTriggerInteraction.Ignore ) )
		{
			Collider	col = hit.collider;
			GameObject	go = col.gameObject;

			SceneObject	so = go.GetComponent <SceneObject>();
			if ( so )
			{
				// Is this a child of a parent object? Then treat the collision as a collision on the parent...
				if ( so.parentGameObject )
				{
					SceneObject	parentSo = so.parentGameObject.GetComponent <SceneObject>();
					if ( parentSo )
						{ parentSo.OnTriggerEnter( m_BulletCollider ); }
				}
				else
					{ so.OnTriggerEnter( m_BulletCollider ); }	// otherwise send a collision event as the colliding object..
			}
		}

		// The next sweep starts here, so consecutive segments cover the whole path without gaps.
		m_StartPosition = pos;
	}
}
