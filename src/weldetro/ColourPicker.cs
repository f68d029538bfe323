using UnityEngine.UI;

namespace weldetro
{
   /// <summary>
   /// Has no behaviour of its own beyond the base dialog.
   /// </summary>
   public class ColourPicker : UIDialog
   {
      void Start()
      {
      }

      // Update is called once per frame
      void Update()
      {

      }
   }
}
