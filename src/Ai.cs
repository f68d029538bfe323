using UnityEngine;

public class Ai : MonoBehaviour
{
    public enum AiDifficulty
    {
        EASY,
        NORMAL,
        HARD,

        /// <summary>
        /// Sentinel equal to the real level count (3); keep it last so it stays correct.
        /// </summary>
        DIFFICULTY_COUNT
    };

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
