/*
 * Serializable component data that carries a setup reference and weapon data, and exposes the
 * weapon data through a property that reads and replaces the serialized field.
 */
using System;
using UnityEngine;

namespace weldetro
{
    [Serializable]
    public class ModelGenericComponentData : ModelComponentData
    {
        public ModelComponentSetup m_componentSetup = null;

        [SerializeField] ModelComponentWeapon m_WeaponData = new ModelComponentWeapon();

        public ModelComponentWeapon weaponData { get { return m_WeaponData; } set { m_WeaponData = value; } }

        public void UpdateData()
        {

        }

    }

}
