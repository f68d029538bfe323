using UnityEngine;



namespace weldetro {
    /// <summary>
    /// Holds a dialog reference but has no behaviour yet.
    /// </summary>
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] Dialog m_Dialog = null;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }

}// namespace weldetro{
