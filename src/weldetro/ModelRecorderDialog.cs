/*
 * Derives from UIDialog and adds no members of its own.
 */
using UnityEngine;

namespace weldetro
{
    public class ModelRecorderDialog : UIDialog
    {
    }
}
