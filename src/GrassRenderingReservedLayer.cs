/*
 * Exposes a single mutable static int, layer_num, set to 31.
 */
using UnityEngine;

public class GrassRenderingReservedLayer
{
    public static int layer_num = 31;
}
