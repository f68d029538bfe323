using UnityEngine;

/// <summary>
/// Renders this object's camera with EffectShader in place of each material's shader, matched by
/// the "RenderType" tag.
/// </summary>
public class SkyboxGroundDepthCamera : MonoBehaviour
{
	public Shader EffectShader;

	public SkyboxGroundDepthCamera()
	{
	}

    // Start is called before the first frame update
    void Start()
    {
		Camera component = base.gameObject.GetComponent<Camera>();
		// Does nothing when no Camera sits on the same object.
		if (component)
		{
			component.SetReplacementShader(EffectShader, "RenderType");
		}
	}

    // Update is called once per frame
    void Update()
    {
        
    }
}
