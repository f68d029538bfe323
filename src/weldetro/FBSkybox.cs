/*
 * Turns a six-sided skybox material into six child objects arranged as a cube around the origin.
 * Setup runs from an inspector button and first clears whatever an earlier run built. It then
 * reads the six face textures and the rotation from the material and makes one material per face
 * with m_Shader. Finally it instantiates m_FacePrefab six times, offsets each copy by m_Size along
 * one axis and turns it. The lists m_Textures, m_Materials and m_Faces are rebuilt in Face order,
 * so index i in each one refers to the same face.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace weldetro
{
    
    [ExecuteInEditMode]
    public class FBSkybox : SerializedMonoBehaviour
    {
        [InlineEditor(InlineEditorModes.GUIOnly, InlineEditorObjectFieldModes.Boxed)]
        [SerializeField] public Material m_SkyboxMaterial;

        [SerializeField] public GameObject m_FacePrefab;
        [SerializeField] private Shader m_Shader;
        [SerializeField] public List<Texture> m_Textures = new List<Texture>();
        [SerializeField] public List<Material> m_Materials = new List<Material>();
        [SerializeField] public List<GameObject> m_Faces = new List<GameObject>();

        /// <summary>
        /// Distance from the root to each face along that face's axis.
        /// </summary>
        [SerializeField] private float m_Size = 100;

        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        /// <summary>
        /// Count is the number of faces and bounds the texture loop; the later loops use the
        /// literal 6, which must match it.
        /// </summary>
        private enum Face
        {
            Front = 0,
            Back = 1,
            Left = 2,
            Right = 3,
            Up = 4,
            Down = 5,
            Count = 6
        }

        [Button(ButtonSizes.Medium)]
        public void Setup()
        {
            try
            {
                // Clearing and destroying first lets Setup run repeatedly without stacking extra
                // faces or materials.
                m_Textures.Clear();
                m_Materials.Clear();
                foreach (var face in m_Faces) Util.Destroy(face);
                m_Faces.Clear();
                Util.DestroyAllChildren(gameObject);

                var rotationOffset = 0f;

                // A failed property read is logged and leaves the offset at 0, so the build
                // continues unrotated.
                try
                {
                    rotationOffset = m_SkyboxMaterial.GetFloat("_Rotation");
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // A material rotation of 30 gives a root yaw of 330, turning the cube the opposite
                // way; 0 or a negative value gives 0.
                var rotation = rotationOffset > 0 ? 360f - rotationOffset : 0f;

                for (var i = 0; i < (int) Face.Count; i++)
                {
                    Texture texture = null;

                    switch ((Face) i)
                    {
                        case Face.Front:
                            // These property names are the ones used by Unity's six-sided skybox
                            // shader.
                            texture = m_SkyboxMaterial.GetTexture("_FrontTex");
                            break;
                        case Face.Back:
                            texture = m_SkyboxMaterial.GetTexture("_BackTex");
                            break;
                        case Face.Left:
                            texture = m_SkyboxMaterial.GetTexture("_LeftTex");
                            break;
                        case Face.Right:
                            texture = m_SkyboxMaterial.GetTexture("_RightTex");
                            break;
                        case Face.Up:
                            texture = m_SkyboxMaterial.GetTexture("_UpTex");
                            break;
                        case Face.Down:
                            texture = m_SkyboxMaterial.GetTexture("_DownTex");
                            break;
                    }

                    m_Textures.Add(texture);
                }

                for (var i = 0; i < 6; i++)
                {
                    var material = new Material(m_Shader);
                    material.mainTexture = m_Textures[i];

                    m_Materials.Add(material);
                }

                // The root is reset to the origin with no rotation before the faces are placed, so
                // the positions and rotations assigned below are measured from an unrotated root.
                gameObject.transform.position = Vector3.zero;
                gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);

                for (var i = 0; i < 6; i++)
                {
                    var instance = Instantiate(m_FacePrefab);
                    // Passing false keeps the prefab's local values, which the switch below then
                    // overwrites.
                    instance.transform.SetParent(transform, false);

                    m_Faces.Add(instance);
                    instance.isStatic = true;
                    var children = instance.GetAllChildren();

                    foreach (var child in children) child.isStatic = true;

                    var meshRenderers = instance.GetComponentsInChildren<MeshRenderer>();

                    // Every renderer under one face shares that face's material, so all parts of
                    // the face show the same texture.
                    foreach (var meshRenderer in meshRenderers)
                        meshRenderer.sharedMaterial = m_Materials[i];

                    switch ((Face) i)
                    {
                        case Face.Front:
                            instance.transform.position = Vector3.forward * m_Size;
                            instance.transform.rotation = Quaternion.Euler(0, 180, 0);
                            break;
                        case Face.Back:
                            instance.transform.position = -Vector3.forward * m_Size;
                            instance.transform.rotation = Quaternion.Euler(0, 0, 0);
                            break;
                        case Face.Left:
                            instance.transform.position = Vector3.right * m_Size;
                            instance.transform.rotation = Quaternion.Euler(0, -90, 0);
                            break;
                        case Face.Right:
                            instance.transform.position = -Vector3.right * m_Size;
                            instance.transform.rotation = Quaternion.Euler(0, 90, 0);
                            break;
                        case Face.Up:
                            instance.transform.position = Vector3.up * m_Size;
                            instance.transform.rotation = Quaternion.Euler(-270, 90, -90);
                            break;
                        case Face.Down:
                            instance.transform.position = -Vector3.up * m_Size;
                            instance.transform.rotation = Quaternion.Euler(-90, 0, 180);
                            break;
                    }
                }

                // The yaw is applied only after all faces exist, so they turn together as one
                // cube.
                gameObject.transform.rotation = Quaternion.Euler(0, rotation, 0);

                var allChildren = gameObject.GetAllChildren();

                // Every child returned gets the layer named Skybox, which must exist in the
                // project's layer settings.
                foreach (var child in allChildren) child.layer = LayerMask.NameToLayer("Skybox");
            }
            catch (Exception e)
            {
                // Any exception stops the rest of the build after logging, and whatever was
                // already created stays in place.
                Debug.LogException(e);
            }
        }
    }
}
