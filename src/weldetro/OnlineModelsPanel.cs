/*
 * ModelHangerPanel subclass whose Start and Update hooks both have empty bodies.
 */
using UnityEngine;

namespace weldetro
{
    public class OnlineModelsPanel : ModelHangerPanel
    {
        void Start()
        {

        }
        void Update()
        {

        }
    }
}
