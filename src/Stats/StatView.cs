/*
 * Shows the current customer's elegance, scare and humor requirements as grade letters and bars.
 * Each row is coloured by comparing the requirement with the summed stats of the attachments on
 * the current mask. While enabled, the view listens to AttachmentManager's mask-data and
 * requirement events and rebuilds every row from scratch on each one. Requirements that are all
 * zero hide the panel. statsCanvasGroup fades the whole panel in and out, with _isVisible tracking
 * its state, while statsContentGroup fades only the rows so the star display can take their place
 * and later give it back.
 */
using Attachments;
using Mask;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI;
using DG.Tweening;
using UnityEngine.Serialization;
using System.Collections.Generic;


using Cysharp.Threading.Tasks;

namespace Stats
{
    public class StatView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI eleganceText;
        [SerializeField] private RectTransform eleganceCurrentBar;
        [SerializeField] private RectTransform eleganceNeedBar;

        [SerializeField] private TextMeshProUGUI scareText;
        [SerializeField] private RectTransform scareCurrentBar;
        [SerializeField] private RectTransform scareNeedBar;

        [SerializeField] private TextMeshProUGUI humorText;
        [SerializeField] private RectTransform humorCurrentBar;
        [SerializeField] private RectTransform humorNeedBar;

        [Header("Visibility")]
        [SerializeField] private CanvasGroup statsCanvasGroup;

        [Header("Bar Settings")]
        [SerializeField] private float maxBarWidth = 200f;

        [Header("Star Display")]
        [SerializeField] private StarDisplayView starDisplay;
        [SerializeField] private CanvasGroup statsContentGroup;

        [Header("Stat Text Colors")]
        [SerializeField] private Color satisfiedColor = Color.green;
        [SerializeField] private Color unsatisfiedColor = Color.red;

        [SerializeField] private float fadeInDuration = 0.3f;
        [SerializeField] private float fadeOutDuration = 0.2f;
        [SerializeField] private float statsToStarTransitionDuration = 0.3f;

        /// <summary>
        /// Overwritten from AttachmentManager on every refresh, so anything written here from
        /// outside lasts only until the next event.
        /// </summary>
        public AttachmentNeededStats neededStats;

        /// <summary>
        /// Stops ShowStatsAsync from fading in twice, and decides whether HideStats animates or
        /// simply snaps the alpha to zero.
        /// </summary>
        private bool _isVisible = false;

        private void Start()
        {
            if (statsCanvasGroup != null)
            {
                // The panel starts transparent no matter what the events have already done.
                statsCanvasGroup.alpha = 0f;
            }
            _isVisible = false;
        }

        private string GetGradeFromPoints(float points)
        {
            // Rounding happens before every check. For example, 49.6 becomes 50 and grades S, and
            // 0.4 becomes 0 and grades E. Both of those checks run before
            // AttachmentManager.PointsPerGrade is used.
            int intPoints = Mathf.RoundToInt(points);

            // S rank for 50 and above
            if (intPoints >= 50)
            {
                return "S";
            }

            // E rank for 0 and below
            if (intPoints <= 0)
            {
                return "E";
            }

            // Get grade from value: every 10 points = 1 rank
            // 0-9 = E, 10-19 = D, 20-29 = C, 30-39 = B, 40-49 = A, 50+ = S
            int rank = intPoints / AttachmentManager.PointsPerGrade;
            rank = Mathf.Clamp(rank, 0, 5);

            if (rank == 5)
            {
                return "S";
            }

            // E rank for 0-9 (and anything below 10)
            if (rank == 0)
            {
                return "E";
            }

            // D, C, B, A ranks (1-4) - convert index to letter
            return ((char)('D' - (rank - 1))).ToString();
        }

        private void OnEnable()
        {
            // Subscribes only if the manager already exists when this component is enabled. The
            // immediate refresh shows any changes made while the view was disabled.
            if (AttachmentManager.HasInstance)
            {
                AttachmentManager.Instance.OnMaskDataChanged += OnMaskAttachmentsChanged;
                AttachmentManager.Instance.OnCustomerRequirementsChanged += OnCustomerRequirementsChanged;

                UpdateStatViews();
            }
        }

        private void OnDisable()
        {
            if (AttachmentManager.HasInstance)
            {
                AttachmentManager.Instance.OnMaskDataChanged -= OnMaskAttachmentsChanged;
                AttachmentManager.Instance.OnCustomerRequirementsChanged -= OnCustomerRequirementsChanged;
            }
        }

        private void OnMaskAttachmentsChanged(MaskObject obj)
        {
            UpdateStatViews();
        }

        private void OnCustomerRequirementsChanged(AttachmentNeededStats stats)
        {
            UpdateStatViews();
        }

        private void UpdateStatViews()
        {
            if (!AttachmentManager.HasInstance)
            {
                Debug.LogWarning("AttachmentManager not available yet in UpdateStatViews");
                return;
            }

            neededStats = AttachmentManager.Instance.currentlyNeededStats;
            MaskObject mask = AttachmentManager.Instance.CurrentMask.value;

            // All three requirements at zero are treated as having no requirement at all, so the
            // panel hides and the bars and text keep their old values.
            if (neededStats.elegance == 0 && neededStats.scare == 0 && neededStats.humor == 0)
            {
                HideStats();
                return;
            }

            float currentElegance = 0f;
            float currentScare = 0f;
            float currentHumor = 0f;

            // Without a mask, all three current totals stay at 0. With one, each stat is the sum
            // over every equipped attachment.
            if (mask != null)
            {
                foreach (var attachment in mask.EquippedAttachments)
                {
                    currentElegance += attachment.scriptableAttachment.stats.elegance;
                    currentScare += attachment.scriptableAttachment.stats.scare;
                    currentHumor += attachment.scriptableAttachment.stats.humor;
                }
            }

            // Get grades for display
            string eleganceGrade = GetGradeFromPoints(neededStats.elegance);
            string scareGrade = GetGradeFromPoints(neededStats.scare);
            string humorGrade = GetGradeFromPoints(neededStats.humor);


            // Update text components with operators to the LEFT - display grade letters
            eleganceText.text = neededStats.moreThanElegance ? "≥" + eleganceGrade : "<" + eleganceGrade;
            scareText.text = neededStats.moreThanScare ? "≥" + scareGrade : "<" + scareGrade;
            humorText.text = neededStats.moreThanHumor ? "≥" + humorGrade : "<" + humorGrade;

            // The comparisons use the raw floats, not the grade letters. For example, with
            // moreThanElegance false and a requirement of 20, a current total of exactly 20 fails,
            // because 20 < 20 is false.
            bool eleganceSatisfied = neededStats.moreThanElegance ? currentElegance >= neededStats.elegance : currentElegance < neededStats.elegance;
            bool scareSatisfied = neededStats.moreThanScare ? currentScare >= neededStats.scare : currentScare < neededStats.scare;
            bool humorSatisfied = neededStats.moreThanHumor ? currentHumor >= neededStats.humor : currentHumor < neededStats.humor;

            eleganceText.color = eleganceSatisfied ? satisfiedColor : unsatisfiedColor;
            scareText.color = scareSatisfied ? satisfiedColor : unsatisfiedColor;
            humorText.color = humorSatisfied ? satisfiedColor : unsatisfiedColor;

            // Current and required bars share a scale of 60. With maxBarWidth at 200, a total of
            // 15 gives 15/60 = 0.25, which is 50 units wide, and any value of 60 or more fills the
            // bar.
            float maxPossibleScore = 60f;

            SetBarWidth(eleganceCurrentBar, currentElegance / maxPossibleScore);
            SetBarWidth(scareCurrentBar, currentScare / maxPossibleScore);
            SetBarWidth(humorCurrentBar, currentHumor / maxPossibleScore);

            SetBarWidth(eleganceNeedBar, neededStats.elegance / maxPossibleScore);
            SetBarWidth(scareNeedBar, neededStats.scare / maxPossibleScore);
            SetBarWidth(humorNeedBar, neededStats.humor / maxPossibleScore);
        }

        private void SetBarWidth(RectTransform bar, float normalizedValue)
        {
            if (bar == null) return;

            // Clamping keeps negative totals at zero width and stops totals above the maximum from
            // overflowing the bar.
            float width = Mathf.Clamp01(normalizedValue) * maxBarWidth;
            bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public async UniTask ShowStatsAsync()
        {
            // _isVisible is set before the await, so a second call made during the fade-in returns
            // at once. A missing canvas group turns the call into a no-op.
            if (_isVisible || statsCanvasGroup == null)
                return;

            _isVisible = true;

            // Ensure content group is visible before fading in on root
            if (statsContentGroup != null)
            {
                // TransitionToStarsAsync may have left the rows at alpha 0. Resetting them here
                // makes the root fade reveal the rows again.
                statsContentGroup.alpha = 1;
            }

            // Forcing alpha to 0 makes the fade-in always start from transparent.
            statsCanvasGroup.alpha = 0;
            await statsCanvasGroup.DOFade(1f, fadeInDuration)
                .SetEase(Ease.OutQuad)
                .AsyncWaitForCompletion()
                .AsUniTask();
        }

        public void HideStats()
        {
            if (statsCanvasGroup == null)
                return;

            if (_isVisible)
            {
                _isVisible = false;
                // The fade-out is started but not awaited, so HideStats returns right away.
                statsCanvasGroup.DOFade(0f, fadeOutDuration)
                    .SetEase(Ease.InQuad);
            }
            else
            {
                // An already hidden panel is snapped to transparent without a tween.
                statsCanvasGroup.alpha = 0f;
            }
        }

        /// <summary>
        /// Immediately hides the entire StatView including the parent canvas group.
        /// </summary>
        public void HideStatsImmediate()
        {
            if (statsCanvasGroup == null)
                return;
            
            // Resets the flag so the next ShowStatsAsync call fades in again.
            _isVisible = false;
            statsCanvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Transitions from stat rows to star display with fade animations.
        /// </summary>
        public async UniTask TransitionToStarsAsync(int starCount)
        {
            // Fade out stats content
            if (statsContentGroup != null)
            {
                // Each step is awaited, so the stars appear only after the rows have finished
                // fading out. Whichever group or display is missing, its step is skipped.
                await statsContentGroup.DOFade(0f, statsToStarTransitionDuration)
                    .SetEase(Ease.InQuad)
                    .AsyncWaitForCompletion()
                    .AsUniTask();
            }

            // Show and fade in stars
            if (starDisplay != null)
            {
                await starDisplay.ShowStarsAsync(starCount);
            }
        }

        /// <summary>
        /// Gets the world positions of all active star icons.
        /// </summary>
        public List<Vector3> GetStarWorldPositions()
        {
            if (starDisplay != null)
            {
                return starDisplay.GetStarWorldPositions();
            }
            // With no star display, a new empty list is returned instead of null, so callers can
            // iterate it directly.
            return new List<Vector3>();
        }

        /// <summary>
        /// Transitions from star display back to stat rows.
        /// </summary>
        public async UniTask TransitionFromStarsAsync()
        {
            // Clear stars after they've been collected
            if (starDisplay != null)
            {
                // The stars are cleared before the rows fade back in. This happens instantly and
                // is not animated.
                starDisplay.ClearStars();
            }

            // Fade in stats content
            if (statsContentGroup != null)
            {
                await statsContentGroup.DOFade(1f, statsToStarTransitionDuration)
                    .SetEase(Ease.OutQuad)
                    .AsyncWaitForCompletion()
                    .AsUniTask();
            }
        }

        /// <summary>
        /// Clears stars from display without transitioning view.
        /// </summary>
        public void ClearStarsOnly()
        {
            // Leaves the rows' alpha as it is, so rows faded out by TransitionToStarsAsync stay
            // hidden.
            if (starDisplay != null)
            {
                starDisplay.ClearStars();
            }
        }
    }
}
