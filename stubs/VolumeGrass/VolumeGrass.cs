// Stand-in for the Volume Grass package's grass component (its rendering is not in this repository).
using UnityEngine;

public class VolumeGrass : MonoBehaviour
{
}
