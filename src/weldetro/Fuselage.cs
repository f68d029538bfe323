/*
 * Body shell subtype that adds only an empty constructor to BodyShell.
 */
using System;
using UnityEngine;
using weldetro.json;
using weldetro;

namespace weldetro
{
    [Serializable]
    public class Fuselage : BodyShell
    {
        public Fuselage()
        {
            
        }
    }
}
