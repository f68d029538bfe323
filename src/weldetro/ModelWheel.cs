using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// One wheel of a car, found by FourWheeledVehicle under a fixed name. Its pose is sent to
    /// the other players with the model's photon view.
    /// </summary>
    [Serializable]
    public class ModelWheel : ModelComponent
    {
        [SerializeField]
        private GameObject m_WheelGameObject;

        public GameObject wheelGameObject
        {
            get { return m_WheelGameObject; }
            set { m_WheelGameObject = value; }
        }

        /// <summary>
        /// The wheel is named after its object ("WheelLeftFront", ...) before the hashes are taken.
        /// </summary>
        public override void Setup()
        {
            if (m_WheelGameObject)
            {
                name = m_WheelGameObject.name;
                reference = m_WheelGameObject.name;
                gameObjectName = m_WheelGameObject.name;
            }
            base.Setup();
        }

        /// <summary>
        /// Wheels are left out of the model's moving parts (FourWheeledVehicle), so each wheel
        /// takes its pose from its own component data every frame, with the handedness flipped
        /// as for the other parts. A wheel of another player's car is posed by SerializeView
        /// instead.
        /// </summary>
        public override void Update()
        {
            if (!owner || !m_WheelGameObject)
                return;

            if (MultiplayerConnector.inRoom && owner.modelController)
            {
                PhotonView view = owner.modelController.photonView;
                if (view && !view.isMine)
                    return;
            }

            if (!UpdateComponentData(hashReference) || componentData.hashName == 0 || componentData.hasTransform != 1)
                return;

            WeldetroTransform localTransform = componentData.localTransform;
            m_WheelGameObject.transform.localPosition = new Vector3(localTransform.position.x, localTransform.position.y, -localTransform.position.z);
            m_WheelGameObject.transform.localRotation = new Quaternion(-localTransform.orientation.x, -localTransform.orientation.y, localTransform.orientation.z, localTransform.orientation.w);
        }

        /// <summary>
        /// Local position then local rotation, in the same order both ways. A wheel without an
        /// object still writes and reads both, so the stream stays in step.
        /// </summary>
        public override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                Vector3 localPosition = m_WheelGameObject ? m_WheelGameObject.transform.localPosition : Vector3.zero;
                Quaternion localRotation = m_WheelGameObject ? m_WheelGameObject.transform.localRotation : Quaternion.identity;
                stream.Serialize(ref localPosition);
                stream.Serialize(ref localRotation);
            }
            else
            {
                Vector3 localPosition = Vector3.zero;
                Quaternion localRotation = Quaternion.identity;
                stream.Serialize(ref localPosition);
                stream.Serialize(ref localRotation);
                if (m_WheelGameObject)
                {
                    m_WheelGameObject.transform.localPosition = localPosition;
                    m_WheelGameObject.transform.localRotation = localRotation;
                }
            }
        }

        public override GameObject GetGameObject()
        {
            return m_WheelGameObject;
        }

        public override GameObject[] GetGameObjects()
        {
            if (m_WheelGameObject)
            {
                return new GameObject[] { m_WheelGameObject };
            }
            return new GameObject[0];
        }
    }
}
