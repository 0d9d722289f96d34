/*
 * Displays the player's spendable and total star counts from GameManager.PlayerStars and gives a
 * world position for flying-star animations to target. It subscribes while enabled, draws the
 * current value at once without animation, and on later changes updates the text and punch-scales
 * the icon and number.
 */
using DG.Tweening;
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StarCounterView : MonoBehaviour
    {
        [Header("Display")]
        [SerializeField] private TextMeshProUGUI currentStarsText;
        [SerializeField] private TextMeshProUGUI totalStarsText;
        [SerializeField] private Image starIcon;
        
        [Header("Animation")]
        [SerializeField] private float updateAnimationDuration = 0.3f;
        [SerializeField] private float starIconPunchScale = 0.2f;

        private void OnEnable()
        {
            if (GameManager.HasInstance)
            {
                GameManager.Instance.PlayerStars.onValueChanged += OnStarsChanged;
                // The first draw is unanimated, so enabling the view does not play a pulse.
                UpdateDisplay(GameManager.Instance.PlayerStars.value);
            }
        }

        private void OnDisable()
        {
            if (GameManager.HasInstance)
            {
                GameManager.Instance.PlayerStars.onValueChanged -= OnStarsChanged;
            }
        }

        private void OnStarsChanged((int total, int spendable) stars)
        {
            UpdateDisplayAnimated(stars);
        }

        private void UpdateDisplay((int total, int spendable) stars)
        {
            if (currentStarsText != null)
            {
                currentStarsText.text = stars.spendable.ToString();
            }
            
            if (totalStarsText != null)
            {
                // With total 12 and spendable 5, the texts read "5" and "/ 12".
                totalStarsText.text = $"/ {stars.total}";
            }
        }

        private void UpdateDisplayAnimated((int total, int spendable) stars)
        {
            UpdateDisplay(stars);
            
            if (starIcon != null)
            {
                // Punch with 5 vibrations and elasticity 0.5; the icon's strength comes from
                // starIconPunchScale, while the number below uses a fixed 0.15.
                starIcon.transform.DOPunchScale(
                    Vector3.one * starIconPunchScale,
                    updateAnimationDuration,
                    5,
                    0.5f
                );
            }
            
            if (currentStarsText != null)
            {
                currentStarsText.transform.DOPunchScale(
                    Vector3.one * 0.15f,
                    updateAnimationDuration,
                    5,
                    0.5f
                );
            }
        }

        /// <summary>
        /// Falls back to this object's own position when no icon is assigned.
        /// </summary>
        public Vector3 GetStarCounterPosition()
        {
            Vector3 targetPosition;
            
            if (starIcon != null)
            {
                targetPosition = starIcon.transform.position;
            }
            else
            {
                targetPosition = transform.position;
            }
            
            Debug.Log($"[StarCounter] Target position for flying stars: {targetPosition}");
            return targetPosition;
        }
    }
}
