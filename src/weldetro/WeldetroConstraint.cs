/*
 * Describes a joint between two Weldetro rigid bodies and, when the component starts, sends it to
 * a plugin as a JSON event. Start packs six per-axis motion modes into the constraint data. For
 * each assigned body it also packs the object's instance id, the body's id and its world position
 * and rotation. It serializes the result with JsonUtility and passes it to ApplicationManager
 * under the name createConstraint. UpdateLocalTransforms copies the same world poses into the
 * serialized fields. Because of ExecuteInEditMode, Start also runs in the editor.
 */
using UnityEngine;

namespace weldetro
{
[ExecuteInEditMode]
public class WeldetroConstraint : MonoBehaviour
{
	/////////////////////////////////////////////////
	// public members
	/////////////////////////////////////////////////
	public WeldetroRigidBody m_RigidBodyA = null;
	public WeldetroRigidBody m_RigidBodyB = null;

	/// <summary>
	/// Sent as int, so locked is 0, limited is 1 and free is 2; reordering the members changes what
	/// the receiver gets.
	/// </summary>
	public enum EAxisMotion 
	{
		eLOCKED,
		eLIMITED,
		eFREE
	}
	public EAxisMotion m_MotionAxisX = EAxisMotion.eFREE;
	public EAxisMotion m_MotionAxisY = EAxisMotion.eFREE;
	public EAxisMotion m_MotionAxisZ = EAxisMotion.eFREE;
	public EAxisMotion m_MotionTwist = EAxisMotion.eFREE;
	public EAxisMotion m_MotionSwing1 = EAxisMotion.eFREE;
	public EAxisMotion m_MotionSwing2 = EAxisMotion.eFREE;

	/// <summary>
	/// Written by UpdateLocalTransforms from each body's world position and rotation. Start reads
	/// the transforms directly rather than these fields.
	/// </summary>
	public Vector3 m_LocalPositionA= Vector3.zero;
	public Vector3 m_LocalPositionB = Vector3.zero;

	public Quaternion m_LocalOrientationA = Quaternion.identity;
	public Quaternion m_LocalOrientationB = Quaternion.identity;

	/////////////////////////////////////////////////
	// public properties
	/////////////////////////////////////////////////
	public WeldetroRigidBody rigidBodyA
	{
		get
		{
			return m_RigidBodyA;
		}
		set
		{
			m_RigidBodyA = value;
		}
	}
	
	public WeldetroRigidBody rigidBodyB
	{
		get
		{
			return m_RigidBodyB;
		}
		set
		{
			m_RigidBodyB = value;
		}
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	void Start ()
	{
		ApplicationManager _ApplicationManager = ApplicationManager.instance;

		weldetro.json.actor_event_data constraint = new weldetro.json.actor_event_data();

		weldetro.json.constraint_data data = constraint.componentData.constraintData;

		data.motionAxisX = (int)m_MotionAxisX;
		data.motionAxisY = (int)m_MotionAxisY;
		data.motionAxisZ = (int)m_MotionAxisZ;
		data.motionTwist = (int)m_MotionTwist;
		data.motionSwing1 = (int)m_MotionSwing1;
		data.motionSwing2 = (int)m_MotionSwing2;

		// If a body is unassigned, its actor, id and pose stay at the data's default values, and
		// the event is still sent.
		if(m_RigidBodyA)
		{ 
			data.actorA = m_RigidBodyA.gameObject.GetInstanceID();
			data.rigidBodyA = m_RigidBodyA.id;

			Vector3 position = m_RigidBodyA.transform.position;
			Quaternion orientation = m_RigidBodyA.transform.rotation;
		
			// These values are world space, taken straight from the body's transform.
			data.localPositionA = new weldetro.json.vec4(position.x, position.y, position.z);
			data.localOrientationA = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);

		}
		
		if(m_RigidBodyB)
		{
			data.actorB = m_RigidBodyB.gameObject.GetInstanceID();
			data.rigidBodyB = m_RigidBodyB.id;

			Vector3 position = m_RigidBodyB.transform.position;
			Quaternion orientation = m_RigidBodyB.transform.rotation;
		
			data.localPositionB = new weldetro.json.vec4(position.x, position.y, position.z);
			data.localOrientationB = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);

		}
		
		string json = JsonUtility.ToJson(constraint);
	
		PluginEvent evt = new PluginEvent();
		evt.arg1 = json;
		
		
		// With no ApplicationManager instance the JSON is built and then dropped, so no constraint
		// is created.
		if(_ApplicationManager)
		{
			_ApplicationManager.SendPluginEvent("createConstraint", evt);
		}
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void UpdateLocalTransforms()
	{
		if(m_RigidBodyA)
		{
			m_LocalPositionA = m_RigidBodyA.transform.position;
			m_LocalOrientationA = m_RigidBodyA.transform.rotation;
		}
		
		if(m_RigidBodyB)
		{
			m_LocalPositionB = m_RigidBodyB.transform.position;
			m_LocalOrientationB = m_RigidBodyB.transform.rotation;
		}
	}
}
}
