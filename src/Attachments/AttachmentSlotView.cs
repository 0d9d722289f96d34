using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Managers;

namespace Attachments
{
    /// <summary>
    /// The source slot for one attachment type. Pressing on it spawns an instance, dragging moves
    /// it, and releasing keeps it only when it is over the mask.
    /// </summary>
    public class AttachmentSlotView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public ScriptableAttachment attachmentData;
        [SerializeField] private Image attachmentImage;

        private AttachmentObject currentDraggedObject;
        private Canvas _canvas;
        private Camera _canvasCamera;
        private Image draggedAttachmentImage;
        private Color originalColor;

        private void OnEnable()
        {
            if (attachmentData == null)
                Debug.LogError(attachmentData == null);
            else
                attachmentImage.sprite = attachmentData.containerSprite;

            _canvas = GetComponentInParent<Canvas>();
            if (_canvas != null)
            {
                // Overlay canvases need a null camera for ScreenSpaceToLocalPoint conversions.
                _canvasCamera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            //Instantiate a new attachment to the cursor
            currentDraggedObject = AttachmentManager.CreateAttachmentInstance(attachmentData);
            // The instance is positioned before it is selected, so the transform tool starts out
            // at the cursor.
            SetDraggedObjectPosition(eventData);
            
            //Set it as the currently selected attachment
            AttachmentManager.Instance.CurrentlySelectedAttachment.value = currentDraggedObject;

            // Get the image component for color feedback
            if (currentDraggedObject != null)
            {
                draggedAttachmentImage = currentDraggedObject.ObjectImage;
                if (draggedAttachmentImage != null)
                {
                    // The colour is cached at spawn time, so the red feedback tint can always be
                    // reverted.
                    originalColor = draggedAttachmentImage.color;
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (currentDraggedObject != null)
            {
                SetDraggedObjectPosition(eventData);
                
                // Provide visual feedback: red if not on mask, original color if on mask
                UpdateAttachmentColorFeedback();
            }
        }

        private void SetDraggedObjectPosition(PointerEventData eventData)
        {
            if (currentDraggedObject == null)
                return;

            RectTransform rectTransform = currentDraggedObject.GetComponent<RectTransform>();
            if (rectTransform == null)
                return;

            RectTransform parentRect = rectTransform.parent as RectTransform;
            // The conversion is made into the parent's space, because localPosition is relative to
            // the parent.
            if (parentRect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, eventData.position, _canvasCamera, out Vector2 localPoint))
            {
                rectTransform.localPosition = localPoint;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            //Check if the attachment is on the mask
            if (currentDraggedObject != null)
            {
                // Reset color before placement
                if (draggedAttachmentImage != null)
                {
                    // The colour is reset before the mask check, so a placed attachment never
                    // keeps the red tint.
                    draggedAttachmentImage.color = originalColor;
                }

                if (currentDraggedObject.CheckIfOnMask())
                {
                    Debug.Log($"{currentDraggedObject.gameObject.name} was placed on mask!");
                    //Add the attachment to the mask's equipped attachments
                    Mask.MaskObject mask = AttachmentManager.Instance.CurrentMask.value;
                    if (mask != null)
                    {
                        //Add the attachment to the mask's equipped attachments
                        mask.EquippedAttachments.Add(currentDraggedObject);
                        //Parent the attachment to the mask's applied attachment root
                        currentDraggedObject.transform.SetParent(mask.appliedAttachmentRoot, true);
                    }
                }
                else
                {
                    Debug.Log($"{currentDraggedObject.gameObject.name} was not placed on mask. Destroying.");
                    // A drop off the mask discards the instance. When the mask is null, a drop
                    // onto a MaskObject keeps the instance even though it is never equipped.
                    Destroy(currentDraggedObject.gameObject);
                }

                // Clear reference after handling placement
                currentDraggedObject = null;
                draggedAttachmentImage = null;
            }
        }

        /// <summary>
        /// Update visual feedback based on whether mouse is over mask
        /// </summary>
        private void UpdateAttachmentColorFeedback()
        {
            // Each call repeats up to nine UI raycasts, once per drag event.
            if (draggedAttachmentImage == null || currentDraggedObject == null)
                return;

            // Check mask overlap and apply color feedback
            if (currentDraggedObject.CheckIfOnMask())
            {
                draggedAttachmentImage.color = originalColor; // Original color when valid
            }
            else
            {
                draggedAttachmentImage.color = Color.red; // Red when invalid
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}
