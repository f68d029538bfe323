/*
 * Copies an InputField's text into its text component every frame when that component has an
 * EmojiSupport, and refuses to exist in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

using Elnonia.EmojiAssist;
[ExecuteInEditMode]
[RequireComponent(typeof(InputField))]
public class InputFieldEmojiSupport : MonoBehaviour
{
    void Awake()
    {
        // Removes itself when added in the editor outside play mode.
        if (!Application.isPlaying && Application.isEditor)
        {
            Debug.LogError("cannot add object in editmode");
            DestroyImmediate(this);
            return;
        }

    }
    void Update()
    {
        InputField field = GetComponent<InputField>();
        if (field != null && field.textComponent != null && field.textComponent.GetComponent<EmojiSupport>() != null)
        {
            field.textComponent.text = field.text;
        }
    }
}
