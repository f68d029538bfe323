/*
 * Empty MonoBehaviour: its only hook, Start, has no body.
 */
using UnityEngine;

namespace weldetro
{
    public class OnlineMenuCreatePanel : MonoBehaviour
    {

        void Start()
        {

        }
    }
}
