/*
 * Sets the emission of the car lights material when the scene starts. The emission map becomes the
 * material's main texture, and the emission colour is white scaled to 1.5 when a Scenery object
 * reports night, or to 1.0 otherwise.
 */
using UnityEngine;

namespace weldetro {
    public class SceneCar : SceneObject
    {
        [SerializeField]
        private Material m_LightsMaterial;

        public override void Start() {
            // The material is edited directly, so every renderer that shares it sees the change.
            if (m_LightsMaterial) {
                Scenery scenery = FindObjectOfType<Scenery>();
                // If no Scenery is found, the day brightness of 1.0 is used.
                if (scenery && scenery.isNight) {
                    m_LightsMaterial.SetTexture("_EmissionMap", m_LightsMaterial.mainTexture);
                    float intensity = 1.5f;
                    Color color = Color.white;
                    Color finalColor = color * intensity;
                    m_LightsMaterial.SetColor("_EmissionColor", finalColor);
                }
                else {
                    m_LightsMaterial.SetTexture("_EmissionMap", m_LightsMaterial.mainTexture);
                    float intensity = 1.0f;
                    Color color = Color.white;
                    Color finalColor = color * intensity;
                    m_LightsMaterial.SetColor("_EmissionColor", finalColor);
                }
            }
        }

        public override void Update() {

        }
    }
}
