using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Canopy of a model. It can be hidden from the workbench ("setCanopyVisibility"); the
    /// native core then reports the new state in the canopy's component data.
    /// </summary>
    [Serializable]
    public class CanopyComponent : DefaultModelComponent
    {
        public GameObject canopyObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        /// <summary>
        /// A canopy found by name on a plane is given a reference without Setup, so the
        /// reference hash is taken here as well.
        /// </summary>
        public override void Init()
        {
            base.Init();
            hashReference = Util.hashInt(reference);
        }

        /// <summary>
        /// Follows the visibility the native core holds for the canopy. A canopy without an owner
        /// was never set up and is left alone; a zero hashName in the fetched data means there is
        /// no data for it, and the canopy keeps its state.
        /// </summary>
        public override void Update()
        {
            if (!owner)
                return;
            if (!UpdateComponentData(hashReference) || componentData.hashName == 0)
                return;

            isVisible = componentData.isVisible == 1;
            if (canopyObject && canopyObject.activeSelf != isVisible)
            {
                canopyObject.SetActive(isVisible);
            }
        }
    }
}
