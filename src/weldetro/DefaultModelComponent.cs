using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Plain model part (servo, servo horn, battery and the "default" class parts): its graphics
    /// object is the child of the owner model named by gameObjectName.
    /// </summary>
    [Serializable]
    public class DefaultModelComponent : ModelComponent
    {
        [SerializeField]
        protected GameObject m_GameObject;

        /// <summary>
        /// Hashes name and reference, then looks up the graphics object. Without an owner, or
        /// without a gameObjectName, the object found earlier is kept.
        /// </summary>
        public override void Setup()
        {
            try
            {
                base.Setup();
                FindGameObject();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The named child object is looked up first as written, then with dots replaced by
        /// underscores; for example "Servo.001" would be retried as "Servo_001".
        /// </summary>
        protected void FindGameObject()
        {
            if (!owner || string.IsNullOrEmpty(gameObjectName))
                return;

            m_GameObject = Util.FindChildByName(owner.gameObject, gameObjectName);
            if (!m_GameObject)
            {
                m_GameObject = Util.FindChildByName(owner.gameObject, gameObjectName.Replace('.', '_'));
            }
        }

        public override GameObject GetGameObject()
        {
            return m_GameObject;
        }

        /// <summary>
        /// The graphics object, or an empty array when it was not found.
        /// </summary>
        public override GameObject[] GetGameObjects()
        {
            if (m_GameObject)
            {
                return new GameObject[] { m_GameObject };
            }
            return new GameObject[0];
        }
    }
}
