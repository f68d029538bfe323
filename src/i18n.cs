/*
 * Translates UI text and tooltips tagged "i18n" under the UIManager's object, using gettext-style
 * .po files. Start first collects the tagged fields and records each one's current text as its
 * native string. It then parses the language file into a separate list and writes the matching
 * translations back into the widgets. setLanguage repeats the load-and-apply steps later, and
 * languageSetters forwards UI calls to it. Errors are logged rather than thrown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System;
using weldetro;



public class i18n : MonoBehaviour {

    [SerializeField] private string nativeLanguage = "en";
    /// <summary>
    /// Starts out equal to nativeLanguage, so the first Start leaves the text as it is.
    /// </summary>
    private string language = "en"; //iso639-1 code
    private string tagName = "i18n";
    /// <summary>
    /// Start prefixes this with Application.dataPath, so for "fr" the file read is
    /// &lt;dataPath&gt;/StreamingAssets/languages/fr.po; setLanguage relies on Start having already
    /// run.
    /// </summary>
    private string dir = "/StreamingAssets/languages/";

    /// <summary>
    /// Each entry keeps the text captured when the fields were first collected, so later switches
    /// always start from the original strings and never from already-translated ones.
    /// </summary>
    private List<TranslationObject> textFields;
    private List<TranslationObject> translations;
    private bool isErrored;

    // Use this for initialization
    void Start () {
        dir = Application.dataPath + dir;
        getAllTextFields();
        if (!isErrored)
        {
            getLanguageFile();
        }
        if (!isErrored)
        {
            applyTranslation();
        }
        
    }

    private void applyTranslation()
    {
        if (textFields.Count > 0)
        {
            foreach (TranslationObject textObject in textFields)
            {
                if (language == nativeLanguage)
                {
                    // Going back to the native language restores the captured originals instead of
                    // searching for them.
                    textObject.setTranslation(textObject.nativeString);
                }
                else
                {
                    textObject.setTranslation(findTranslation(textObject.nativeString));
                }
            }
        }
    }

    private bool checkTagExists()
    {
        bool exists = false;        
        exists = true;
        return exists;
    }

    /// <summary>
    /// Only the descendants are returned, not the root itself. Direct children come first, followed
    /// by Util.GetAllChildren's results for each child in turn.
    /// </summary>
    List<GameObject> GetAllChildren(GameObject go)
    {
        if (!go)
        {
            return new List<GameObject>();
        }
        List<GameObject> kids = new List<GameObject>();
        foreach (Transform child in go.transform)
            kids.Add(child.gameObject);

        List<GameObject> grandkids = new List<GameObject>();
        foreach (GameObject child in kids)
        {
            List<GameObject> grandchild = Util.GetAllChildren(child);
            grandkids.AddRange(grandchild);
        }

        kids.AddRange(grandkids);
        return kids;
    }

    private void getAllTextFields()
    {
        //check exists in tags
        bool exists = checkTagExists();

        if (!exists)
        {
            Debug.LogError("Tag '" + tagName + "' does not exist in this project. Please add it to the TagManager");
            isErrored = true;
        }
        else
        {
            isErrored = false; //set to false
            textFields = new List<TranslationObject>();
            UIManager manager = UIManager.instance;
            // The search is rooted at UIManager.instance, so only tagged objects under that object
            // are translated.
            List<GameObject> gameObjects = GetAllChildren(manager.gameObject);
            foreach (GameObject textObjects in gameObjects)
            {
                if (textObjects.tag == tagName)//tagName="i18n"
                {
                    //Outputs/Text
                    Text textBox = textObjects.GetComponent<Text>();
                    if (textBox)
                    {
                        TranslationObject translate = new TranslationObject();

                        translate.textBox = textBox;
                        translate.nativeString = textBox.text;

                        // An object that has both a Text and a TooltipTrigger yields two separate
                        // entries, one for each.
                        textFields.Add(translate);
                    }

                    //Outputs/Tooltip
                    Jallator.UIWidgets.TooltipTrigger tooltip = textObjects.GetComponent<Jallator.UIWidgets.TooltipTrigger>();
                    if (tooltip)
                    {
                        TranslationObject tips = new TranslationObject();
                        tips.tooltipTrigger = tooltip;
                        tips.nativeString = tooltip.tooltip;

                        textFields.Add(tips);
                    }

                }
            }
        }
        
    }

    private void getLanguageFile()
    {
        // The native language needs no file, and translations is left as it was.
        if (language == nativeLanguage)
        {
            return;
        }

        try
        {
            // The list is created before the read, so a missing file leaves it empty and
            // findTranslation then returns every native string unchanged.
            translations = new List<TranslationObject>();
            string iso639_1_code = System.IO.File.ReadAllText(this.dir + this.language + ".po");

            using (StringReader reader = new StringReader(iso639_1_code))
            {
                string line;
                bool naitveCapture = false;
                bool translateCapture = false;
                TranslationObject translate = new TranslationObject();
                while ((line = reader.ReadLine()) != null)
                {
                    //msgid at start
                    if (line.StartsWith("msgid \"\""))
                    {
                        naitveCapture = true;
                        translate = new TranslationObject();
                        translate.nativeString = String.Empty;
                    }
                    else if (line.StartsWith("msgid "))
                    {
                        translate = new TranslationObject();
                        // For a single-line `msgid "Hello"`, the 6-character prefix is removed,
                        // backslashes are dropped and the outer quotes are trimmed, which leaves
                        // Hello.
                        translate.nativeString = line.Remove(0, 6).Replace(@"\", string.Empty).Trim(new char[] { '"' });//keep lines so markup compatible
                    }
                    if (naitveCapture && line.StartsWith("\""))
                    {
                        translate.nativeString = translate.nativeString + line.Trim(new char[] { '"' });
                    }

                    if (translateCapture && line.StartsWith("\""))
                    {
                        // Each continuation line of a multi-line msgstr is appended with a
                        // trailing "\n". Because getTranslation returns empty when nativeString is
                        // empty, an entry with an empty msgid never builds up more than its latest
                        // line.
                        translate.setTranslation((translate.getTranslation() + line.Trim(new char[] { '"' }) + "\n"));
                    }

                    //msgstr at end of msgid
                    if (line.StartsWith("msgstr \"\""))
                    {
                        
                        translateCapture = true;
                        naitveCapture = false;
                    }
                    else if (line.StartsWith("msgstr "))
                    {
                        
                        if (!String.IsNullOrEmpty(line))
                        {
                            // For a one-line `msgstr "Hola"`, the 7-character prefix is removed,
                            // leaving Hola. The entry is then stored and both capture flags are
                            // reset.
                            translate.setTranslation(line.Remove(0, 7).Replace(@"\", string.Empty).Trim(new char[] { '"' }));
                        }

                        translations.Add(translate);
                        naitveCapture = false;
                        translateCapture = false;
                    }

                    // A blank line (or one of only quotes) closes a multi-line msgstr. The final
                    // "\n" is removed, so "Linea uno \nlinea dos\n" is stored as "Linea uno
                    // \nlinea dos".
                    if (translateCapture && line.Trim(new char[] { '"' }) == String.Empty)
                    {
                        try
                        {
                            string x = translate.getTranslation();
                            if (!String.IsNullOrEmpty(x))
                            {
                                translate.setTranslation(x.Remove(x.Length - 1));
                            }
                            translations.Add(translate);
                            naitveCapture = false;
                            translateCapture = false;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e, this);
                        }

                    }
                }
            }
            
        }

        catch (FileNotFoundException e)
        {
            Debug.LogException(e, this);
        }
        catch (Exception e)
        {
            Debug.LogException(e, this);
        }

    }

    private string findTranslation(string nativeString)
    {
        if (translations.Count > 0)
        {
            foreach(TranslationObject translation in translations)
            {
                // Newlines are removed from the widget's text before comparing, because multi-line
                // msgids were joined without them. The first entry that matches wins if there are
                // duplicates.
                if(translation.nativeString == nativeString.Replace("\n", String.Empty))
                {
                    return translation.getTranslation();
                }
            }
        }
        // When no entry matches, the native text is returned. An entry that matches but has an
        // empty translation also leaves the widget unchanged, since setTranslation ignores empty
        // strings.
        return nativeString;
    }

    public void setLanguage(string iso639_1_code)
    {
        this.language = iso639_1_code;
        // Tagged fields are collected again only if the earlier attempt failed; otherwise the list
        // from Start is reused.
        if (isErrored)
        {
            getAllTextFields();
        }
        if (!isErrored)
        {
            getLanguageFile();
        }
        if (!isErrored)
        {
            applyTranslation();
        }
    }

    
}


/// <summary>
/// Lets UI events such as buttons change the language through a serialized reference to the i18n
/// component.
/// </summary>
public class languageSetters : MonoBehaviour
{
    [SerializeField] private i18n i18nObject;

    public void setLanguage(string iso639_1_code)
    {
        i18nObject.setLanguage(iso639_1_code);
    }

}

/// <summary>
/// One translatable item: the source string, the widget(s) to update, and the last translation that
/// was applied.
/// </summary>
public class TranslationObject
{
    public string nativeString = String.Empty;
    public Text textBox;
    public Jallator.UIWidgets.TooltipTrigger tooltipTrigger;
    private string translatedString = String.Empty;

    public void setTranslation (string translation)
    {
        // Null or empty translations are ignored, so the stored value and the widget keep their
        // previous text.
        if (!String.IsNullOrEmpty(translation))
        {
            translatedString = translation;
            if (textBox)
            {
                textBox.text = translation;
            }
            if (tooltipTrigger)
            {
                tooltipTrigger.tooltip = translation;
            }
        }
    }

    public string getTranslation()
    {
        // Entries with an empty source string always report an empty translation, whatever has
        // been stored.
        if (nativeString == String.Empty)
        {
            return String.Empty;
        }
        return translatedString;
    }
}
