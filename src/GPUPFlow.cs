/*
 * Drives the velocities of the ParticleSystem on this object from a noise-based flow field
 * evaluated on the GPU. LateUpdate measures how much particle-system time has passed. Once
 * updateRate is reached, DoParticles copies the live particles out and sends their positions to a
 * compute kernel (DX11) or through a half-float texture blit with a hidden material. It then
 * writes the returned vectors back as velocities. Both routes get the same uniforms from the
 * inspector fields, and InitializeParticlesIfNeeded runs before each pass so references and the
 * particle buffer exist even in edit mode.
 */
using UnityEngine;
using System.Linq;

[AddComponentMenu("Effects/GPU-P Flow")]
[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class GPUPFlow : MonoBehaviour
{
    [Header("Particle Settings")]
    [Tooltip("If enabled, uses a compute shader version of the code rather than a fragment shader. Compute shaders only work in dx11+ hence the label dx11. Whether or not this provides any benefit or performance increase is up for debate, in my tests dx11 just barely beats the dx9 version but its pretty negligible.")]
    public bool DX11 = false;
    [Tooltip("If enabled this option will rotate the particle system towards the force vector of the flow, as well as adjust the initial particle speed based on the magnitude of the force vector of the flow. This option is more helpful for low update speeds on the flow.")]
    public bool dynamicRotationAndSpeed = true;
    [Tooltip("Time in seconds (Delta Time) between updates of the velocity of particles by the simulation.")]
    [Range(0.01f, 1f)] public float updateRate = 0.1f;
    [Tooltip("Number of times noise is compounded in the flow simulation. This basically has an exponential effect on noise amount while.")]
    [Range(1f, 12f)] public int noiseIterations = 3;
    [Tooltip("Scale of the position of the noise on the particles. This is a bit hard to explain and its best just to play with it to get a feel for it.")]
    [Range(0.01f, 100f)] public float noisePositionScale = 0.25f;
    [Tooltip("Timescale the noise plays out on, pretty simple.")]
    [Range(0f, 5f)] public float noiseTimescale = 1;
    [Tooltip("Scale of the noise applied to particles each iteration.")]
    [Range(0.01f, 5f)] public float noiseScale = 0.5f;
    [Tooltip("Think of this as an extra bit of noise amplification to turbulate results a bit.")]
    [Range(0.01f, 5f)] public float turbulence = 0.5f;
    [Tooltip("The force vector which determines the flow direction and speed.")]
    public Vector3 forces = new Vector3(3, 0, 0);

    [SerializeField] private ParticleSystem pSys;
    /// <summary>
    /// Scratch array shared by GetParticles and SetParticles; it is only reallocated when shorter
    /// than maxParticles, so it never shrinks.
    /// </summary>
    [SerializeField] private ParticleSystem.Particle[] parts;
    [SerializeField] private ComputeShader particleShader;
    [SerializeField] private Material particleFragMat;
    /// <summary>
    /// Particle-system time of the last finished pass, compared with pSys.time to throttle updates.
    /// </summary>
    private float lastUpdate;
    private float deltaTime;

    // Linq DELEGATE CACHE
    static System.Func<ParticleSystem.Particle, Vector3> cbw;
    static System.Func<ParticleSystem.Particle, Color> cbx;

    void Reset()
    {
        InitializeParticlesIfNeeded();
    }

    void Start()
    {
        InitializeParticlesIfNeeded();
    }

    /// <summary>
    /// Must run right before each dispatch so the kernel sees current inspector values; u_time
    /// follows pSys.time, so the noise advances with particle time rather than wall time.
    /// </summary>
    void SetCShaderVars()
    {
        particleShader.SetInt("NOISE_OCTAVES", noiseIterations);
		particleShader.SetFloat("NOISE_POSITION_SCALE", noisePositionScale);
		particleShader.SetFloat("NOISE_TIME_SCALE", noiseTimescale);
		particleShader.SetFloat("NOISE_SCALE", noiseScale);
		particleShader.SetVector("BASE_SPEED", forces);
        particleShader.SetFloat("u_time", pSys.time);
        particleShader.SetFloat("u_persistence", turbulence);
    }

    /// <summary>
    /// Same uniform names as SetCShaderVars, so both routes read identical settings.
    /// </summary>
    void SetFShaderVars()
    {
        particleFragMat.SetInt("NOISE_OCTAVES", noiseIterations);
		particleFragMat.SetFloat("NOISE_POSITION_SCALE", noisePositionScale);
		particleFragMat.SetFloat("NOISE_TIME_SCALE", noiseTimescale);
		particleFragMat.SetFloat("NOISE_SCALE", noiseScale);
		particleFragMat.SetVector("BASE_SPEED", forces);
        particleFragMat.SetFloat("u_time", pSys.time);
        particleFragMat.SetFloat("u_persistence", turbulence);
    }

    void LateUpdate()
    {
        if(dynamicRotationAndSpeed)
        {
            // Points the emitter along forces and uses its length as start speed; with forces
            // (3,0,0) particles leave facing +X at speed 3.
            transform.rotation = Quaternion.LookRotation(forces.normalized);
            pSys.startSpeed = forces.magnitude;
        }

        // Abs keeps the throttle working when a looping system's time wraps: lastUpdate 2.95 and
        // time 0.05 give 2.9, which passes any updateRate, so the pass runs at once.
        deltaTime = Mathf.Abs(pSys.time - lastUpdate);
        if (deltaTime >= updateRate )
        {
            DoParticles();
        }
    }

    void InitializeParticlesIfNeeded()
    {
        if (pSys == null)
        {
            pSys = GetComponent<ParticleSystem>();
        }
        if (parts == null || parts.Length < pSys.maxParticles)
        {
            parts = new ParticleSystem.Particle[pSys.maxParticles];
        }
        if (!particleFragMat)
        {
            particleFragMat = new Material(Shader.Find("Hidden/ParticleFrag"));
        }
        if(!particleShader)
        {
            
        }
    }

    void DoParticles()
    {
        InitializeParticlesIfNeeded();
        if (pSys.isPlaying)
        {

            int num = pSys.GetParticles(parts);
            // Returning here, or while the system is not playing, leaves lastUpdate unchanged, so
            // LateUpdate retries on the next frame.
            if (num == 0) return;

            if (DX11)
            {
                Vector3[] pos = parts.Take(num).Select(p => p.position).ToArray();
                ComputeBuffer cbuffer;
                int kernelHandle = this.particleShader.FindKernel("Particulate");
                SetCShaderVars();
                // Stride of three floats matches Vector3; the buffer is created and released
                // within each pass.
                cbuffer = new ComputeBuffer(num, sizeof(float) * 3);
				cbuffer.SetData(pos);
                particleShader.SetBuffer(kernelHandle, "partPosBuff", cbuffer);
                int sqrNum = Mathf.CeilToInt(Mathf.Sqrt(num));
                // Width of the square grid the particles are laid out in, e.g. 10 particles give
                // 4.
                particleShader.SetInt("texWidth", sqrNum);
                // Rounded-up division sets the group count, e.g. sqrNum 8 gives 2 groups per axis.
                particleShader.Dispatch(kernelHandle, (sqrNum + 6) / 7, (sqrNum + 6) / 7, 1);
                // The buffer contents after the dispatch are read back over pos and used as
                // velocities, index for index.
                cbuffer.GetData(pos);
                cbuffer.Release();

                for (int i = 0; i < num; i++)
                {
                    parts[i].velocity = pos[i];
                }
            }
            else
            {
                // Position becomes the RGB of a color; the Vector3 to Vector4 cast leaves alpha at
                // 0.
                Color[] pos = parts.Take(num).Select(p => (Color)(Vector4)p.position).ToArray();
                SetFShaderVars();
                
                // write to texture instead of buffer
                int sqrNum = Mathf.CeilToInt(Mathf.Sqrt(num));
                // Pads to a full square with default zero colors; 10 particles give a 4x4 texture
                // with 6 padded pixels, which are never copied back to particles.
                System.Array.Resize(ref pos, sqrNum * sqrNum);
                // ARGBHalf holds half floats, so positions and results are stored at reduced
                // precision.
                Texture2D tex2d = new Texture2D(sqrNum, sqrNum, TextureFormat.ARGBHalf, false);
                tex2d.SetPixels(pos); //dunno if this needs to be here but seemed like a good idea
                tex2d.Apply();
                RenderTexture renderTex = new RenderTexture(sqrNum, sqrNum , 0, RenderTextureFormat.ARGBHalf);
                Graphics.Blit(tex2d, renderTex, particleFragMat);
                // Blit leaves renderTex as the active render target, so ReadPixels copies the
                // shaded result back into tex2d before the active target is cleared.
                tex2d.ReadPixels(new Rect(0, 0, sqrNum, sqrNum), 0, 0);
                RenderTexture.active = null;
                renderTex.Release();
                DestroyImmediate(renderTex);
                // GetPixels uses the same ordering as SetPixels, so tex[i] belongs to particle i.
                Color[] tex = tex2d.GetPixels();
                DestroyImmediate(tex2d);

                for (int i = 0; i < num; i++)
                {
                    parts[i].velocity = new Vector4(tex[i].r, tex[i].g, tex[i].b, tex[i].b);
                }
            }
            
            // Only the first num particles are written back.
            lastUpdate = pSys.time;
            pSys.SetParticles(parts, num);
        }
    }
}
