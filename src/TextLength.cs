using UnityEngine;
using UnityEngine.UI;


public class TextLength : MonoBehaviour {
    public Text t;

    // Update is called once per frame
    void Update () {
        // Length counts UTF-16 units, so one emoji above U+FFFF counts as 2.
        this.gameObject.GetComponent<Text>().text = "Len:" + t.text.Length;
		
	}
}
