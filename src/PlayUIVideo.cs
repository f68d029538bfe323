/*
 * Shows a movie on the attached RawImage and starts it once, looping if Looped is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayUIVideo : MonoBehaviour
{
    public MovieTexture movie;
    public bool Looped;

    void Start()
    {
        GetComponent<RawImage>().texture = movie;
        movie.loop = Looped;
        movie.Play();
    }
    void Update()
    {

    }

}
