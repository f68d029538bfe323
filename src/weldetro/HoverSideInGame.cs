/*
 * Hover game that also requires the model's forward to lie within 60° of its start rotation's
 * right or left, as IsSideIn tests.
 */
using UnityEngine;

namespace weldetro
{
    public class HoverSideInGame : HoverTrainingGame
    {
        // Update is called once per frame
        public override void Update()
        {
            base.Update();

            bool isHovering = IsHovering() && IsSideIn();

            if (isHovering)
            {
                hoverTime += Time.deltaTime * GetCenterOffset();
            }
            else
            {
                // A miss decays hoverTime by 10% per frame instead of resetting it.
                hoverTime = hoverTime * 0.9f;
            }

            hoverSpot.isHovering = isHovering;

            if (hoverTime > targetHoverTime)
            {
                isComplete = true;
            }
        }
    }
}
