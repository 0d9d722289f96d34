/*
 * Turns pointer input on one handle of a transform gizmo into calls on its owning TransformTool.
 * Init must run first: it stores the handle's type and tool, reads the canvas scale factor and
 * camera, and caches the attachment image's colour. A press starts a move, rotate or scale
 * gesture, while FlipX acts once on press instead. Each drag step sends the pointer change since
 * the last event to ApplyTransform and tints the attachment red while it is off the mask. Release
 * ends the gesture, restores the colour and destroys the attachment if it was left off the mask.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using Mask;
using Managers;

namespace TransformTool
{
    public class TransformHandle : MonoBehaviour, 
        IPointerDownHandler, 
        IDragHandler, 
        IPointerUpHandler,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        private HandleType handleType;
        private TransformTool parentTool;
        private Vector2 lastPointerPosition;
        private bool isDragging;
        private Canvas canvas;
        private Camera canvasCamera;
        /// <summary>
        /// Pointer deltas are divided by this so screen-pixel movement becomes canvas units; it
        /// stays 1 if no parent Canvas is found.
        /// </summary>
        private float canvasScaleFactor = 1f;
        
        private Image attachmentImage;
        /// <summary>
        /// Captured in Init and restored on release, and whenever the attachment is back on the
        /// mask, so the red warning tint does not stay after the drag.
        /// </summary>
        private Color originalColor;
        
        public void Init(HandleType type, TransformTool tool)
        {
            handleType = type;
            parentTool = tool;
            
            canvas = GetComponentInParent<Canvas>();

            if (canvas != null)
            {
                canvasScaleFactor = canvas.scaleFactor;
                // Overlay canvases render without a camera, so a null value makes OnDrag treat the
                // parent's world position as a screen position directly.
                canvasCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
            
            if (parentTool != null && parentTool.ParentAttachment != null)
            {
                attachmentImage = parentTool.ParentAttachment.ObjectImage;
                if (attachmentImage != null)
                {
                    originalColor = attachmentImage.color;
                }
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            // FlipX is a one-shot action: it applies on press with zero delta and angle, and
            // leaves isDragging false so OnDrag ignores later events.
            if (handleType == HandleType.FlipX)
            {
                isDragging = false;
                if (parentTool != null)
                {
                    parentTool.ApplyTransform(handleType, Vector2.zero, 0);
                }
                return;
            }
            
            isDragging = true;
            // Baseline for the first OnDrag delta; without it the first step would be measured
            // from where the previous gesture ended.
            lastPointerPosition = eventData.position;
            
            if (handleType == HandleType.MoveX || handleType == HandleType.MoveY || handleType == HandleType.MoveXY)
            {
                if (parentTool != null)
                {
                    parentTool.BeginMoving();
                }
            }
            
            if (handleType == HandleType.Rotate && parentTool != null)
            {
                parentTool.BeginRotation();
            }
            
            if (handleType == HandleType.Scale && parentTool != null)
            {
                parentTool.BeginScaling();
            }
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            if (handleType == HandleType.FlipX) return;
            if (!isDragging || parentTool == null) return;
            
            Vector2 currentPointerPosition = eventData.position;
            Vector2 delta = currentPointerPosition - lastPointerPosition;
            
            if (handleType == HandleType.Rotate)
            {
                Vector2 attachmentScreenPos;
                Vector3 attachmentWorldPos = transform.parent.position;
                
                if (canvasCamera != null)
                {
                    attachmentScreenPos = RectTransformUtility.WorldToScreenPoint(canvasCamera, attachmentWorldPos);
                }
                else
                {
                    attachmentScreenPos = attachmentWorldPos;
                }
                
                // Rotation uses the angle swept around the handle's parent rather than the raw
                // delta: a pointer moving from (100,0) to (0,100) relative to that centre gives
                // angles 0 and 90, so the tool rotates by 90 degrees.
                Vector2 previousVector = lastPointerPosition - attachmentScreenPos;
                Vector2 currentVector = currentPointerPosition - attachmentScreenPos;
                
                float previousAngle = Mathf.Atan2(previousVector.y, previousVector.x) * Mathf.Rad2Deg;
                float currentAngle = Mathf.Atan2(currentVector.y, currentVector.x) * Mathf.Rad2Deg;
                
                // DeltaAngle wraps the difference into -180..180, so crossing the Atan2 seam from
                // 179 to -179 yields 2 degrees instead of -358.
                float deltaAngle = Mathf.DeltaAngle(previousAngle, currentAngle);
                
                parentTool.ApplyTransform(handleType, Vector2.zero, deltaAngle);
            }
            else
            {
                // Example: a 30-pixel drag on a canvas with scale factor 1.5 is sent as 20 canvas
                // units.
                Vector2 scaledDelta = delta / canvasScaleFactor;
                parentTool.ApplyTransform(handleType, scaledDelta, 0);
            }
            
            // Stored after applying, so each drag step sends only its own incremental change.
            lastPointerPosition = currentPointerPosition;
            
            UpdateAttachmentColorFeedback();
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            isDragging = false;
            
            if (handleType == HandleType.Rotate && parentTool != null)
            {
                parentTool.EndRotation();
            }
            
            if (handleType == HandleType.Scale && parentTool != null)
            {
                parentTool.EndScaling();
            }
            
            if (attachmentImage != null)
            {
                attachmentImage.color = originalColor;
            }
            
            // Runs on release of any handle, FlipX included: an attachment left off the mask is
            // removed from the current mask's equipped list, destroyed, and cleared from the
            // selection if it was the selected one.
            if (parentTool != null && parentTool.ParentAttachment != null)
            {
                var attachment = parentTool.ParentAttachment;
                
                if (!attachment.CheckIfOnMask())
                {
                    Debug.Log($"{attachment.gameObject.name} was moved off mask. Removing from mask.");
                    
                    var mask = AttachmentManager.Instance.CurrentMask.value;
                    if (mask != null && mask.EquippedAttachments.Contains(attachment))
                    {
                        mask.EquippedAttachments.Remove(attachment);
                    }
                    
                    Object.Destroy(attachment.gameObject);
                    
                    if (AttachmentManager.Instance.CurrentlySelectedAttachment.value == attachment)
                    {
                        AttachmentManager.Instance.CurrentlySelectedAttachment.value = null;
                    }
                }
            }
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Killing the running tween on the transform first stops an enter and an exit scale
            // from fighting when the pointer crosses the edge quickly.
            DOTween.Kill(transform);
            transform.DOScale(Vector3.one * 1.1f, 0.15f).SetEase(Ease.OutExpo);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            DOTween.Kill(transform);
            transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.OutExpo);
        }
        
        private void UpdateAttachmentColorFeedback()
        {
            if (attachmentImage == null || parentTool?.ParentAttachment == null) return;
            
            var attachment = parentTool.ParentAttachment;
            if (attachment.CheckIfOnMask())
            {
                attachmentImage.color = originalColor;
            }
            else
            {
                attachmentImage.color = Color.red;
            }
        }
    }
}
