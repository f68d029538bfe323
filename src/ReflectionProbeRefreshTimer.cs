/*
 * Re-renders the sibling ReflectionProbe in an endless coroutine that is started in Start, waiting
 * 1 / requiredFrameUpdateRate seconds between renders.
 */
using UnityEngine;
using System.Collections;

public class ReflectionProbeRefreshTimer : MonoBehaviour
{
    public float requiredFrameUpdateRate = 30f;

    ReflectionProbe rProbe;
    float forWaitForSecFloat;

    void Awake()
    {
    }

    void Start()
    {
        rProbe = GetComponent<ReflectionProbe>();
        StartCoroutine(RefreshProbe());
    }

    IEnumerator RefreshProbe()
    {
        while (true)
        {
            rProbe.RenderProbe();

            yield return new WaitForSeconds(forWaitForSecFloat);

            // The interval is computed after the first wait, so that wait uses the initial 0. At
            // 30 the later waits are about 0.033 seconds.
            forWaitForSecFloat = 1f / requiredFrameUpdateRate;
        }
    }
}
