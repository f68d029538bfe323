/*
 * Declares original and instanced material arrays and an empty Setup.
 */
using UnityEngine;

namespace weldetro
{
    public class RotorComponentDynamic : MonoBehaviour
    {
        private Material[] m_OriginalMaterials; 
        private Material[] m_InstancedMaterials;

        
        public void Setup()
        {

        }
    }
}
