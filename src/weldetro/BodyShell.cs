using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Body shell of a car or multirotor (and, through Fuselage, of a plane): the part whose
    /// graphics take the model's hue.
    /// </summary>
    [Serializable]
    public class BodyShell : DefaultModelComponent
    {
        public BodyShell()
        {

        }
    }
}
