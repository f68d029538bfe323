/*
 * Hover game that also requires the model's forward to lie within 60° of its start rotation's
 * forward, as IsTailIn tests.
 */
using UnityEngine;

namespace weldetro
{
    public class HoverTailInGame : HoverTrainingGame
    {
        // Update is called once per frame
        public override void Update()
        {
            base.Update();

            bool isHovering = IsHovering() && IsTailIn();

            if (isHovering)
            {
                hoverTime += Time.deltaTime * GetCenterOffset();
            }
            else
            {
                // Unlike the other variants, a miss resets progress to zero.
                hoverTime = 0.0f;
            }

            hoverSpot.isHovering = isHovering;

            if (hoverTime > targetHoverTime)
            {
                isComplete = true;
            }
        }
    }
}
