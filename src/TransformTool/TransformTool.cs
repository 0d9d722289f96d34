/*
 * Transform gizmo that sits under an AttachmentObject and is active only while that attachment is
 * the one selected in AttachmentManager. In Start, each assigned TransformHandle gets its
 * HandleType and a reference to this tool. ApplyTransform turns a handle type with a drag delta or
 * angle into a move, rotation, horizontal flip or scale of the attachment's RectTransform. Each
 * LateUpdate, the tool cancels out the parent's rotation and scale so it stays upright at a
 * constant size. The Begin and End methods and SetPositionFromClick set the flags that decide
 * whether LateUpdate also pins the tool to a locked or clicked world point.
 */
using Attachments;
using UnityEngine;
using UnityEngine.Rendering;

namespace TransformTool
{
    public class TransformTool : MonoBehaviour
    {
        [Header("Handle References")]
        [SerializeField] private TransformHandle handleMoveX;
        [SerializeField] private TransformHandle handleMoveY;
        [SerializeField] private TransformHandle handleMoveXY;
        [SerializeField] private TransformHandle handleRotate;
        [SerializeField] private TransformHandle handleFlipX;
        [SerializeField] private TransformHandle handleScale;

        /// <summary>
        /// Found once in Awake. If there is no such ancestor, the component disables itself, and
        /// _parentRect stays null.
        /// </summary>
        private AttachmentObject _parentAttachment;
        private RectTransform _parentRect;
        private bool _isRotating;
        private bool _isScaling;
        /// <summary>
        /// World position captured when rotation or scaling begins, and held there until the
        /// matching End call.
        /// </summary>
        private Vector3 _lockedWorldPosition;
        private bool _useClickPosition;
        /// <summary>
        /// Valid only while _useClickPosition is true. Any Begin method clears that flag.
        /// </summary>
        private Vector3 _clickWorldPosition;

        public AttachmentObject ParentAttachment => _parentAttachment;

        private void Awake()
        {
            _parentAttachment = GetComponentInParent<AttachmentObject>();

            if (_parentAttachment == null)
            {
                Debug.LogError("TransformTool must be a child of an AttachmentObject!");
                enabled = false;
                return;
            }

            _parentRect = _parentAttachment.GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            if (AttachmentManager.HasInstance)
            {
                AttachmentManager.Instance.CurrentlySelectedAttachment.onValueChanged += OnAttachmentSelectionChanged;
                // Refreshes on enable as well, since the selection may have changed while this
                // object was inactive.
                UpdateVisibility();
            }
        }

        private void OnDisable()
        {
            if (AttachmentManager.HasInstance)
            {
                AttachmentManager.Instance.CurrentlySelectedAttachment.onValueChanged -= OnAttachmentSelectionChanged;
            }
        }

        private void Start()
        {
            if (handleMoveX != null)
            {
                // Each handle is optional. A missing one is skipped and that kind of transform is
                // simply not offered.
                handleMoveX.Init(HandleType.MoveX, this);
            }

            if (handleMoveY != null)
            {
                handleMoveY.Init(HandleType.MoveY, this);
            }

            if (handleMoveXY != null)
            {
                handleMoveXY.Init(HandleType.MoveXY, this);
            }

            if (handleRotate != null)
            {
                handleRotate.Init(HandleType.Rotate, this);
            }

            if (handleFlipX != null)
            {
                handleFlipX.Init(HandleType.FlipX, this);
            }

            if (handleScale != null)
            {
                handleScale.Init(HandleType.Scale, this);
            }

            // Set initial visibility
            UpdateVisibility();
        }

        /// <summary>
        /// Called when the selected attachment changes - updates visibility.
        /// </summary>
        private void OnAttachmentSelectionChanged(AttachmentObject newSelection)
        {
            UpdateVisibility();
        }

        /// <summary>
        /// Updates the visibility of the transform tool based on selection state.
        /// Tool is only visible when this tool's parent attachment is selected.
        /// </summary>
        private void UpdateVisibility()
        {
            if (_parentAttachment == null)
            {
                return;
            }

            // Selection is compared by reference, and the result is false when there is no
            // manager.
            bool shouldBeVisible = AttachmentManager.HasInstance &&
                                  AttachmentManager.Instance.CurrentlySelectedAttachment.value == _parentAttachment;

            // Activates or deactivates the whole GameObject, which includes every handle under it.
            gameObject.SetActive(shouldBeVisible);
        }

        private void LateUpdate()
        {
            if (_parentAttachment == null || _parentRect == null)
            {
                return;
            }

            // Resets world rotation every frame so the handles stay aligned with the screen axes
            // however the attachment is rotated.
            transform.rotation = Quaternion.identity;

            Vector3 parentScale = _parentRect.localScale;
            float scaleX = Mathf.Abs(parentScale.x);
            float scaleY = Mathf.Abs(parentScale.y);
            // Uses the inverse of the parent's absolute scale. For example, a parent scale of (2,
            // -0.5) gives (0.5, 2). Magnitudes of 0.001 or less fall back to 1 to avoid dividing
            // by near-zero.
            transform.localScale = new Vector3(
                scaleX > 0.001f ? 1f / scaleX : 1f,
                scaleY > 0.001f ? 1f / scaleY : 1f,
                1f
            );

            // While rotating or scaling, the tool is held where it was when the drag began.
            // Otherwise changes to the parent would carry the tool along. A click point applies
            // only when no such drag is active.
            if (_isRotating || _isScaling)
            {
                transform.position = _lockedWorldPosition;
            }
            else if (_useClickPosition)
            {
                transform.position = _clickWorldPosition;
            }
        }

        public void ApplyTransform(HandleType handleType, Vector2 delta, float angleDelta)
        {
            if (_parentAttachment == null)
            {
                return;
            }

            // Looked up again on each call instead of using the cached _parentRect.
            RectTransform parentRect = _parentAttachment.GetComponent<RectTransform>();
            if (parentRect == null)
            {
                return;
            }

            switch (handleType)
            {
                case HandleType.MoveX:
                    // Deltas are added to localPosition as they are, so they are in the coordinate
                    // space of the attachment's own parent.
                    parentRect.localPosition += new Vector3(delta.x, 0, 0);
                    break;
                case HandleType.MoveY:
                    parentRect.localPosition += new Vector3(0, delta.y, 0);
                    break;
                case HandleType.MoveXY:
                    parentRect.localPosition += new Vector3(delta.x, delta.y, 0);
                    break;
                case HandleType.Rotate:
                    // Rotates about the local z axis by angleDelta degrees.
                    parentRect.Rotate(0, 0, angleDelta);
                    break;
                case HandleType.FlipX:
                    Vector3 currentScale = parentRect.localScale;
                    // Negating x mirrors the attachment horizontally, and a second flip restores
                    // it.
                    parentRect.localScale = new Vector3(-currentScale.x, currentScale.y, currentScale.z);
                    break;
                case HandleType.Scale:
                    // Both axes grow by the same amount, which is (delta.x + delta.y) × 0.01.
                    // Magnitudes are clamped to 0.1 through 3, then the original signs are put
                    // back so a flip survives. For example, a scale of (-1, 1) with a delta of
                    // (20, 10) gives 0.3, producing (-1.3, 1.3, 1). Z is always set to 1.
                    float scaleDelta = (delta.x + delta.y) * 0.01f;
                    float currentScaleX = Mathf.Abs(parentRect.localScale.x);
                    float currentScaleY = Mathf.Abs(parentRect.localScale.y);
                    float newScaleX = currentScaleX + scaleDelta;
                    float newScaleY = currentScaleY + scaleDelta;
                    newScaleX = Mathf.Clamp(newScaleX, 0.1f, 3f);
                    newScaleY = Mathf.Clamp(newScaleY, 0.1f, 3f);
                    newScaleX *= Mathf.Sign(parentRect.localScale.x);
                    newScaleY *= Mathf.Sign(parentRect.localScale.y);
                    parentRect.localScale = new Vector3(newScaleX, newScaleY, 1);
                    break;
            }
        }

        public void BeginMoving()
        {
            // Only releases the click pin, so the tool goes back to following the parent.
            _useClickPosition = false;
        }

        public void BeginRotation()
        {
            _isRotating = true;
            // Captures the current world position, which may be a click point that was just
            // released.
            _lockedWorldPosition = transform.position;
            _useClickPosition = false;
        }

        public void EndRotation()
        {
            _isRotating = false;
        }

        public void BeginScaling()
        {
            _isScaling = true;
            _lockedWorldPosition = transform.position;
            _useClickPosition = false;
        }

        public void EndScaling()
        {
            _isScaling = false;
        }

        public void SetPositionFromClick(Vector2 screenPosition)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                return;
            }

            RectTransform toolRect = GetComponent<RectTransform>();
            if (toolRect == null)
            {
                return;
            }

            // RectTransformUtility expects a null camera for overlay canvases, and the canvas
            // camera for the other render modes.
            Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

            // Projects the screen point onto the plane of the tool's rect. If the projection
            // fails, the position and flag are left unchanged.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(toolRect, screenPosition, cam, out Vector3 worldPoint))
            {
                _clickWorldPosition = worldPoint;
                _useClickPosition = true;
            }
        }
    }
}
