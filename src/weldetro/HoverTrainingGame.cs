/*
 * Base for hover games, in which the user holds the model over a fixed spot. Start places this
 * object on the nearest accepted surface behind the start position. Update marks the model spot by
 * IsWithin and shows percent progress, then subclasses apply their hover test and hoverTime rule
 * after calling base.Update. The four orientation checks compare a model axis with a
 * start-rotation axis using a 0.5 dot threshold. OnStarted shows the instruction after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    public class HoverTrainingGame : TrainingGame
    {
        [SerializeField]
        private float m_HoverTime;
        [SerializeField]
        private float m_TargetHoverTime = 10.0f;

        public float hoverTime
        {
            get
            {
                return m_HoverTime;
            }
            set
            {
                m_HoverTime = value;
            }
        }

        public float targetHoverTime
        {
            get
            {
                return m_TargetHoverTime;
            }
            set
            {
                m_TargetHoverTime = value;
            }
        }

        public override void OnComplete()
        {
            UIManager uiManager = UIManager.instance;
            uiManager.ShowInformation("Hover training complete.", 5.0f);
        }

        public override void Start()
        {
            try
            {
                // SetupCollision dereferences modelSpot, so it runs after the spot creation calls.
                // A throw at any step is logged and skips the remaining steps.
                CreateHoverSpot();
                CreateModelSpot();
                SetupCollision();
                UpdateSettings();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void OnDestroy()
        {
            // When this game is destroyed, any remaining hover spot is handed to Util.Destroy.
            if (hoverSpot)
            {
                Util.Destroy(hoverSpot);
            }
        }

        // Update is called once per frame
        public override void Update()
        {
            try
            {
                base.Update();

                // The model spot is coloured by IsWithin every frame, independent of the
                // subclass's hover test.
                modelSpot.isHovering = IsWithin();

                UIManager uiManager = UIManager.instance;
                // This runs before the subclass updates hoverTime, so the HUD shows the previous
                // frame's value. For example, 2.5 of 10 shows 25.
                uiManager.trainingHud.progressPieChart.progress = Mathf.RoundToInt(Mathf.Clamp(m_HoverTime / m_TargetHoverTime, 0.0f, 1.0f) * 100.0f);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void SetupCollision()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                Vector3 startPosition = appManager.modelStartPosition;
                Quaternion startRot = appManager.modelStartRotation;

                // The point lies distanceFromStart behind the start position along the start
                // rotation. It is then raised 3 units so the downward ray begins above the
                // surface.
                Vector3 startPoint = startPosition + startRot * -Vector3.forward * distanceFromStart;
                float collisionPlaneHeight = 3.0f;
                startPoint += Vector3.up * collisionPlaneHeight;

                Ray r = new Ray(startPoint, Vector3.down);

                RaycastHit[] hits = Physics.RaycastAll(r);

                // Keeps the nearest accepted hit; with no accepted hit, the transform stays where
                // it was.
                float minDist = 1.0e10f;
                GameObject firstObj = null;

                foreach (RaycastHit hit in hits)
                {
                    // Accepts hits on layers in rayCollisionMask, except this object, the model
                    // spot, and objects whose names contain Model, HoverSpot or Rotor. For
                    // example, layer 8 passes when mask bit 1<<8 = 256 is set.
                    if ((1 << hit.collider.gameObject.layer & rayCollisionMask) != 0 && hit.collider.gameObject != gameObject && hit.collider.gameObject != modelSpot.gameObject && !hit.collider.gameObject.name.Contains("Model") && !hit.collider.gameObject.name.Contains("ModelSpot") && !hit.collider.gameObject.name.Contains("HoverSpot") && !hit.collider.gameObject.name.Contains("Rotor") && hit.distance < minDist)
                    {
                        firstObj = hit.collider.gameObject;
                        // The position moves on each closer hit, so after the loop it sits at the
                        // nearest hit's point.
                        transform.position = hit.point;
                        minDist = hit.distance;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected bool IsInverted()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                ModelController model = appManager.modelController;

                if (model)
                {
                    Quaternion startRot = appManager.modelStartRotation;

                    Vector3 modelPosition = model.transform.position;
                    Quaternion modelRotation = model.transform.rotation;

                    Vector3 modelDown = startRot * Vector3.down;
                    Vector3 currentUp = modelRotation * Vector3.up;

                    // A dot above 0.5 means the model's up lies within 60° of the start down.
                    // Upside down gives 1, level gives −1.
                    if (Vector3.Dot(modelDown, currentUp) > 0.5f)
                    {
                        return true;
                    }
                }
            }

            // Returns false when the manager or model is missing.
            return false;
        }

        protected bool IsSideIn()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                ModelController model = appManager.modelController;

                if (model)
                {
                    Quaternion startRot = appManager.modelStartRotation;

                    Vector3 modelPosition = model.transform.position;
                    Quaternion modelRotation = model.transform.rotation;

                    Vector3 modelRight = startRot * Vector3.right;
                    Vector3 currentForward = modelRotation * Vector3.forward;

                    // The absolute value accepts either side, so forward along the start right or
                    // the start left both count.
                    if (Mathf.Abs(Vector3.Dot(modelRight, currentForward)) > 0.5f)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected bool IsNoseIn()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                ModelController model = appManager.modelController;

                if (model)
                {
                    Quaternion startRot = appManager.modelStartRotation;

                    Vector3 modelPosition = model.transform.position;
                    Quaternion modelRotation = model.transform.rotation;

                    // Nose in means the model faces the start rotation's back, toward where
                    // SetupCollision places the spot.
                    Vector3 modelForward = startRot * -Vector3.forward;
                    Vector3 currentForward = modelRotation * Vector3.forward;

                    if (Vector3.Dot(modelForward, currentForward) > 0.5f)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected bool IsTailIn()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                ModelController model = appManager.modelController;

                if (model)
                {
                    Quaternion startRot = appManager.modelStartRotation;

                    Vector3 modelPosition = model.transform.position;
                    Quaternion modelRotation = model.transform.rotation;

                    // Tail in compares against the start forward itself, so the model faces away
                    // from the spot behind it.
                    Vector3 modelForward = startRot * Vector3.forward;
                    Vector3 currentForward = modelRotation * Vector3.forward;

                    if (Vector3.Dot(modelForward, currentForward) > 0.5f)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Coroutines
        IEnumerator StartMessageCoroutine(string message)
        {
            yield return new WaitForSeconds(3.0f);

            ApplicationManager appManager = ApplicationManager.instance;

            // Checks loading only once and waits one extra second; it does not wait for loading to
            // finish.
            if (appManager.isModelLoading || appManager.isSceneLoading)
            {
                yield return new WaitForSeconds(1.0f);
            }

            UIManager uiManager = UIManager.instance;
            uiManager.ShowInformation(message, 5.0f);
        }

        public override void OnStarted()
        {
            // The coroutine runs on this component, so it stops if the object is deactivated or
            // destroyed before the message shows.
            StartCoroutine(StartMessageCoroutine("Hover over the spot while it's green."));
        }
    }
}
