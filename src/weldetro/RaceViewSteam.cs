/*
 * Declares an empty Unity component whose Start and Update hooks both do nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro
{
    public class RaceViewSteam : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }

}
