using UnityEngine;

namespace weldetro
{
/// <summary>
/// Has no members of its own and adds nothing to WeldetroCollider.
/// </summary>
public class WeldetroConcaveCollider : WeldetroCollider
{
}
}
