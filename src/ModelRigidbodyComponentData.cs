/*
 * Serializable rigidbody settings: a component name and a mass that starts at 1.
 */
using System;
using UnityEngine;
using weldetro.json;

[Serializable]
public class ModelRigidbodyComponentData
{
    public String name = "Rigidbody";
    public float m_Mass = 1.0f;

}
