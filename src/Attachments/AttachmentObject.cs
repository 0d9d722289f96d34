/*
 * An attachment instance placed on the UI canvas, and how it reports whether it sits on a mask.
 * Init gives each instance a fresh guid, a unique name and the sprite from its asset. Clicking it
 * makes it the selection in AttachmentManager. While enabled, it listens for selection changes so
 * its transform tool is shown only while it is the selected attachment. CheckIfOnMask raycasts
 * nine points spread over its rectangle through the EventSystem. It reports true when any of those
 * points hits a MaskObject.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Managers;
using TransformTool;

namespace Attachments
{
    public class AttachmentObject : MonoBehaviour, IPointerClickHandler
    {
        public string guid;
        [SerializeField] public ScriptableAttachment scriptableAttachment;
        [SerializeField] private Image objectImage;
        [SerializeField] private TransformTool.TransformTool transformTool;

        
        /// <summary>
        /// Exposes the image so drag code can tint it during placement without reaching into the
        /// prefab.
        /// </summary>
        public Image ObjectImage => objectImage;

        /// <summary>
        /// true if this object is the currently selected attachment
        /// </summary>
        public bool isSelected => AttachmentManager.Instance.CurrentlySelectedAttachment.value == this;

        /// <summary>
        /// The subscription here is matched by the removal in OnDisable, so a disabled instance
        /// never reacts to selection changes.
        /// </summary>
        private void OnEnable()
        {
            AttachmentManager.Instance.CurrentlySelectedAttachment.onValueChanged += AttachmentSelectionChanged;
        }

        private void OnDisable()
        {
            // Removes the handler only when a manager exists, so disabling after the manager is
            // gone does not go through Instance.
            if (AttachmentManager.HasInstance)
            {
                AttachmentManager.Instance.CurrentlySelectedAttachment.onValueChanged -= AttachmentSelectionChanged;
            }
        }

        /// <summary>
        /// Checks if any sample point of the attachment is on the mask
        /// </summary>
        public bool CheckIfOnMask()
        {
            // The object's own image is taken out of raycasting so it cannot block the mask
            // beneath it, and the old value is restored on every return path.
            bool wasRaycastActive = objectImage.raycastTarget;
            objectImage.raycastTarget = false;

            if (EventSystem.current == null)
            {
                objectImage.raycastTarget = wasRaycastActive;
                return false;
            }

            Canvas canvas = GetComponentInParent<Canvas>();
            // Screen Space Overlay canvases use no camera; any other render mode projects through
            // the canvas's world camera.
            Camera canvasCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;

            RectTransform rectTransform = GetComponent<RectTransform>();
            if (rectTransform == null)
            {
                objectImage.raycastTarget = wasRaycastActive;
                return false;
            }

            // For RectTransforms, sample corners plus mid points and center because a point-only raycast can miss small overlaps.
            Vector3[] corners = new Vector3[4];
            // GetWorldCorners fills the array in the order bottom-left, top-left, top-right,
            // bottom-right, so the four averages below are the edge midpoints.
            rectTransform.GetWorldCorners(corners);

            System.Collections.Generic.List<Vector3> samplePoints = new System.Collections.Generic.List<Vector3>
            {
                corners[0], corners[1], corners[2], corners[3],
                (corners[0] + corners[1]) * 0.5f,
                (corners[1] + corners[2]) * 0.5f,
                (corners[2] + corners[3]) * 0.5f,
                (corners[3] + corners[0]) * 0.5f,
                transform.position
            };

            int hitCount = 0;
            foreach (Vector3 worldPoint in samplePoints)
            {
                Vector2 pointerPosition;
                if (canvasCamera != null)
                {
                    pointerPosition = RectTransformUtility.WorldToScreenPoint(canvasCamera, worldPoint);
                }
                else
                {
                    // On an overlay canvas, a UI element's world position is already in screen
                    // pixels, so it is used directly and its z is dropped.
                    pointerPosition = worldPoint;
                }

                PointerEventData eventData = new PointerEventData(EventSystem.current)
                {
                    position = pointerPosition
                };

                System.Collections.Generic.List<RaycastResult> results = new System.Collections.Generic.List<RaycastResult>();
                // RaycastAll goes through every raycaster of the current EventSystem, so any hit
                // that carries a MaskObject counts.
                EventSystem.current.RaycastAll(eventData, results);

                for (int i = 0; i < results.Count; i++)
                {
                    if (results[i].gameObject.GetComponent<Mask.MaskObject>() != null)
                    {
                        hitCount++;
                        // The break counts each sample point at most once, however many mask
                        // objects it hits.
                        break;
                    }
                }
            }

            objectImage.raycastTarget = wasRaycastActive;
            // A single sample point of the nine over a mask is enough to count as placed.
            return hitCount >= 1;
        }

        /// <summary>
        /// The argument is ignored; isSelected rereads the manager, so every instance compares
        /// itself to the same current value.
        /// </summary>
        private void AttachmentSelectionChanged(AttachmentObject newSelection)
        {
            //Set transform tool active if this is the selected attachment
            transformTool.gameObject.SetActive(isSelected);

        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The selection is set before the tool is moved, so the tool is positioned after this
            // instance becomes selected.
            AttachmentManager.Instance.CurrentlySelectedAttachment.value = this;

            // Move the transform tool to the clicked point.
            if (transformTool != null)
            {
                transformTool.SetPositionFromClick(eventData.position);
            }
        }

        public void Init(ScriptableAttachment attachmentData)
        {
            // A new guid on each Init keeps instances of the same asset apart, including in the
            // GameObject name.
            guid = Guid.NewGuid().ToString();
            scriptableAttachment = attachmentData;
            name = $"{attachmentData.attachmentName}_Instance ({guid})";
            objectImage.sprite = scriptableAttachment.sprite;
        }
    }
}
