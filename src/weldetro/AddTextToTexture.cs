using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Marks a pitch gauge screen whose text is drawn into its texture; the pitch gauge removes it
    /// with its TextMesh when the gauge goes.
    /// </summary>
    public class AddTextToTexture : MonoBehaviour
    {
    }
}
