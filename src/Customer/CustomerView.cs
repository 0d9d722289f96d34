using UnityEngine;
using Attachments;
using DG.Tweening;

namespace Customer
{
    /// <summary>
    /// Owns at most one live Customer instance under customerContainer. The fade acts on the shared
    /// canvasGroup, not on the instance.
    /// </summary>
    public class CustomerView : MonoBehaviour
    {
        [SerializeField] private Transform customerContainer;
        [SerializeField] private Customer customerPrefab;
        [Header("Animation Settings")]
        [SerializeField] private float fadeInDuration = 0.5f;
        [SerializeField] private float fadeOutDuration = 0.3f;
        [SerializeField] private CanvasGroup canvasGroup;

        private Customer _currentCustomer;

        /// <summary>
        /// Create and show a customer with their request
        /// </summary>
        public void ShowCustomer(ScriptableCustomer data, AttachmentNeededStats stats)
        {
            // Hide existing customer if any
            if (_currentCustomer != null)
            {
                // Destroy is deferred to the end of the frame, so the old instance can still be
                // briefly visible next to the new one.
                Destroy(_currentCustomer.gameObject);
            }

            // Instantiate prefab in container
            if (customerPrefab != null && customerContainer != null)
            {
                _currentCustomer = Instantiate(customerPrefab, customerContainer);
                _currentCustomer.Init(data, stats);

                // Animate fade in
                if (canvasGroup != null)
                {
                    // A running fade-out is killed first, so its completion cannot destroy this
                    // customer. The alpha is reset before fading, so a new customer always fades in
                    // from invisible, even if an earlier fade-out left it at 0.
                    DOTween.Kill(canvasGroup);
                    canvasGroup.alpha = 0f;
                    canvasGroup.DOFade(1f, fadeInDuration).SetEase(Ease.OutQuad);
                }
            }
            else
            {
                Debug.LogWarning("CustomerView: CustomerPrefab or CustomerContainer not assigned!");
            }
        }

        /// <summary>
        /// Hide the current customer
        /// </summary>
        public void HideCustomer()
        {
            if (canvasGroup != null)
            {
                // The instance is destroyed only after the fade completes; a ShowCustomer call
                // during the fade kills it.
                canvasGroup.DOFade(0f, fadeOutDuration)
                    .SetEase(Ease.InQuad)
                    .OnComplete(() =>
                    {
                        if (_currentCustomer != null)
                        {
                            Destroy(_currentCustomer.gameObject);
                            _currentCustomer = null;
                        }
                    });
            }
            else if (_currentCustomer != null)
            {
                Destroy(_currentCustomer.gameObject);
                _currentCustomer = null;
            }
        }

        /// <summary>
        /// Show reaction based on satisfaction
        /// </summary>
        public void ShowReaction(bool satisfied)
        {
            if (_currentCustomer != null)
            {
                string reactionText = _currentCustomer.GetReactionDialogue(satisfied);
                _currentCustomer.DisplayDialogue(reactionText);

                // Visual feedback: scale punch or shake
                if (satisfied)
                {
                    // The animation runs on this view's transform, not on the customer instance,
                    // so repeated reactions stack on the same object.
                    transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 5, 0.5f);
                }
                else
                {
                    // Shakes 10 units for 0.5 s with vibrato 20 and randomness 90, without
                    // snapping to whole positions.
                    transform.DOShakePosition(0.5f, 10f, 20, 90, false);
                }
            }
        }

        /// <summary>
        /// Hide dialogue bubble
        /// </summary>
        public void HideDialogue()
        {
            if (_currentCustomer != null)
            {
                _currentCustomer.HideDialogue();
            }
        }

        /// <summary>
        /// Show dialogue bubble
        /// </summary>
        public void ShowDialogue()
        {
            if (_currentCustomer != null)
            {
                _currentCustomer.ShowDialogue();
            }
        }

        /// <summary>
        /// Get the current customer object (for accessing requirements)
        /// </summary>
        public Customer GetCustomerObject()
        {
            return _currentCustomer;
        }
    }
}
