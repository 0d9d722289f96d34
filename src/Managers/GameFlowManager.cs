/*
 * Drives an endless round loop that starts after the main menu. Each round shows a customer with
 * generated requirements, lets the player build a mask until they submit, scores it into stars,
 * then sends the customer away and resets. StartGameLoop launches GameLoopAsync, which awaits the
 * four phase methods in order. Each phase awaits DOTween animations and button presses, all tied
 * to one cancellation token that ResetGameLoopFlag cancels. Button handlers complete the
 * UniTaskCompletionSource that a wait method created just before showing its button. Game state,
 * the current customer and star totals are written to GameManager, and SceneGameFlow reacts to the
 * state.
 */
using System.Threading;
using Attachments;
using Cysharp.Threading.Tasks;
using Customer;
using DG.Tweening;
using UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Stats;

namespace Managers
{
    /// <summary>
    /// Manages the overall game flow: Main Menu -> Customer Phase -> Mask Making Phase -> Evaluation -> Cleanup -> Repeat
    /// Attach this to an empty GameObject in your scene.
    /// </summary>
    public class GameFlowManager : Singleton<GameFlowManager>
    {
        [SerializeField] private CustomerView customerView;
        [SerializeField] private Image mainMenuBackground;
        [SerializeField] private RectTransform mainMenu;
        
        [Header("UI Buttons")]
        [SerializeField] private GameObject continueButton;
        [SerializeField] private GameObject submitButton;
        
        [Header("Star System")]
        [SerializeField] private StarFlyingAnimation starFlyingAnimation;
        [SerializeField] private StarCounterView starCounterView;
        [SerializeField] private float delayBeforeStarFlying = 0.5f;
        
        [Header("Animation Durations")]
        [SerializeField] private float mainMenuTextTransitionDuration = 0.5f;
        [SerializeField] private float mainMenuBackgroundTransitionDuration = 1f;
        [SerializeField] private float customerApproachDuration = 1f;
        [SerializeField] private float customerLeaveDuration = 1f;

        /// <summary>
        /// Each wait method replaces its source with a fresh one before showing its button, so a
        /// click made before that moment cannot complete a later wait. Both sources stay null until
        /// their first wait.
        /// </summary>
        private UniTaskCompletionSource _continueButtonPressed;
        private UniTaskCompletionSource _submitButtonPressed;
        private bool _isGameLoopRunning = false;
        /// <summary>
        /// A new source is created on every StartGameLoop. Its token wraps every await inside the
        /// loop and its phases, so cancelling it stops the loop at whichever await is pending.
        /// </summary>
        private CancellationTokenSource _gameLoopCancellation;

        /// <summary>
        /// Runs after the singleton base setup and sets the opening menu state: controls at x 0 and
        /// the background shown and raycastable. SetupNewGame later undoes each of these settings.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            // Set up initial state: controls in position, background dark and blocking input
            mainMenu.gameObject.SetActive(true);
            mainMenuBackground.gameObject.SetActive(true);
            mainMenu.anchoredPosition = new Vector2(0f,  mainMenu.anchoredPosition.y);
            mainMenuBackground.raycastTarget = true;
            // Alpha 200/255 is about 0.78, so the scene stays faintly visible behind the menu.
            // SetupNewGame fades this alpha to 0.
            mainMenuBackground.color = new Color(0f, 0f, 0f, 200f/0xFF);
        }

        /// <summary>
        /// Called by GameManager.NewGame just before StartGameLoop. It only starts tweens and
        /// returns at once; GameLoopAsync waits out mainMenuTextTransitionDuration so the menu
        /// slide finishes before the first customer arrives.
        /// </summary>
        public void SetupNewGame()
        {
            // Animate main menu controls off downward
            mainMenu.DOAnchorPos(new Vector2(0f, mainMenu.anchoredPosition.y), 0f);
            // The target comes from the current y, so a menu at y 0 ends at y -1000 after the
            // default 0.5 s. InExpo keeps it nearly still at first and fastest at the end.
            mainMenu.DOAnchorPos(new Vector2(0f, mainMenu.anchoredPosition.y - 1000f), mainMenuTextTransitionDuration)
                    .SetEase(Ease.InExpo);
            
            // Fade out dark background
            mainMenuBackground.raycastTarget = false;
            mainMenuBackground.DOFade(0f, mainMenuBackgroundTransitionDuration)
                             .SetEase(Ease.InExpo);
            
            // Hide buttons initially
            if (continueButton != null)
            {
                continueButton.SetActive(false);
            }
            
            if (submitButton != null)
            {
                submitButton.SetActive(false);
            }
        }

        // Called by continue button
        public void OnContinueButtonClicked()
        {
            Debug.Log("[GameFlow] Continue button clicked");
            // The null check covers clicks before the first wait. TrySetResult ignores repeat
            // clicks and clicks after completion, so only the first click in each wait advances
            // the loop.
            _continueButtonPressed?.TrySetResult();
        }

        // Called by submit button
        public void OnSubmitButtonClicked()
        {
            Debug.Log("[GameFlow] Submit button clicked");
            _submitButtonPressed?.TrySetResult();
        }

        public void StartGameLoop()
        {
            // A second call while a loop runs would start a parallel loop over the same views and
            // completion sources, so the call is dropped.
            if (_isGameLoopRunning)
            {
                Debug.LogWarning("[GameFlowManager] Game loop already running, ignoring duplicate call");
                return;
            }
            _isGameLoopRunning = true;
            // Forget starts the loop without awaiting it. The loop never returns on its own, so
            // _isGameLoopRunning only becomes false through ResetGameLoopFlag, which also cancels it.
            _gameLoopCancellation = new CancellationTokenSource();
            GameLoopAsync(_gameLoopCancellation.Token).Forget();
        }

        public void ResetGameLoopFlag()
        {
            _isGameLoopRunning = false;
            // Cancelling makes the pending await in the loop end GameLoopAsync. The next
            // StartGameLoop creates a new source.
            _gameLoopCancellation?.Cancel();
        }

        /// <summary>
        /// Converts the menu delay from seconds to milliseconds (0.5 s becomes 500), then repeats
        /// the four phases forever. Each phase returns only after its last button wait or delay
        /// completes, so phases never overlap.
        /// </summary>
        private async UniTaskVoid GameLoopAsync(CancellationToken cancellationToken)
        {
            // Initial delay for menu transition
            await UniTask.Delay((int)(mainMenuTextTransitionDuration * 1000)).AttachExternalCancellation(cancellationToken);
            
            // Main game loop
            while (true)
            {
                // CUSTOMER PHASE
                await RunCustomerPhaseAsync(cancellationToken);
                
                // MASK MAKING PHASE
                await RunMaskMakingPhaseAsync(cancellationToken);
                
                // EVALUATION PHASE
                await RunEvaluationPhaseAsync(cancellationToken);
                
                // CLEANUP PHASE
                await RunCleanupPhaseAsync(cancellationToken);
            }
        }

        private async UniTask RunCustomerPhaseAsync(CancellationToken cancellationToken)
        {
            Debug.Log("[GameFlow] Starting Customer Phase");
            
            // GameManager.SetGameState skips the write when the state is already Customer, as on
            // the first round after NewGame, so listeners only hear real changes.
            GameManager.Instance.SetGameState(GameState.Customer);
            
            // Generate new customer request
            int difficulty = GameManager.Instance.GetCurrentDifficulty();
            // Difficulty comes from total stars earned: 10 plus 5 per star. For example, 4 total
            // stars gives difficulty 30. Spending stars in the shop does not lower it.
            var customerRequirements = AttachmentManager.Instance.GenerateCustomerRequirements(difficulty);
            var customer = AttachmentManager.Instance.GetRandomCustomer();
            var request = new CustomerRequest(customer, customerRequirements);
            
            // Set current customer in GameManager
            GameManager.Instance.CurrentCustomer.value = request;
            
            // Show customer
            customerView.ShowCustomer(customer, customerRequirements);
            // The dialogue stays hidden while the customer walks in and appears only after the
            // approach tween ends.
            customerView.HideDialogue();
            
            // Animate customer approach from left
            await AnimateCustomerApproachAsync().AttachExternalCancellation(cancellationToken);
            
            // Show dialogue
            customerView.ShowDialogue();
            
            // Show stats UI
            await UniTask.Delay(300).AttachExternalCancellation(cancellationToken);
            // statsViewComponent is optional. When it is unassigned, the stats reveal is skipped
            // and the phase goes straight to the continue wait.
            if (statsViewComponent != null)
            {
                await statsViewComponent.ShowStatsAsync().AttachExternalCancellation(cancellationToken);
            }
            
            // Wait for continue button
            await WaitForContinueButtonAsync().AttachExternalCancellation(cancellationToken);
            
            Debug.Log("[GameFlow] Customer Phase Complete");
        }

        private async UniTask RunMaskMakingPhaseAsync(CancellationToken cancellationToken)
        {
            Debug.Log("[GameFlow] Starting Mask Making Phase");
            
            // Hide customer dialogue but keep customer visible in corner
            customerView.HideDialogue();
            
            // Create new mask
            AttachmentManager.Instance.CreateNewMask();
            // The state switch happens only after CreateNewMask has run, so anything reacting to
            // MaskMaking runs after the new mask exists.
            GameManager.Instance.SetGameState(GameState.MaskMaking);
            
            // Animate stats view to mask making position
            await AnimateStatsViewToMaskMakingAsync().AttachExternalCancellation(cancellationToken);
            
            // Wait for submit button
            await WaitForSubmitButtonAsync().AttachExternalCancellation(cancellationToken);
            
            Debug.Log("[GameFlow] Mask Making Phase Complete");
        }

        private async UniTask RunEvaluationPhaseAsync(CancellationToken cancellationToken)
        {
            Debug.Log("[GameFlow] Starting Evaluation Phase");
            
            // Transition GameManager back to Customer state
            GameManager.Instance.SetGameState(GameState.Customer);
            
            // Animate stats view back to customer position
            await AnimateStatsViewToCustomerPositionAsync().AttachExternalCancellation(cancellationToken);
            
            // Get current mask
            var mask = AttachmentManager.Instance.CurrentMask.value;
            
            // Calculate satisfaction using new method
            var stars = AttachmentManager.Instance.CalculateCustomerSatisfaction(mask, out var maskStats);
            
            Debug.Log($"[GameFlow] Mask Evaluation - Stars: {stars}/5, Stats: E{maskStats.elegance} S{maskStats.scare} H{maskStats.humor}");
            
            // Show customer dialogue again
            customerView.ShowDialogue();
            
            // Show reaction based on stars (happy if >= 3 stars, angry otherwise)
            bool isSatisfied = stars >= 3;
            customerView.ShowReaction(isSatisfied);
            
            // Small delay before star flying animation
            await UniTask.Delay((int)(delayBeforeStarFlying * 1000)).AttachExternalCancellation(cancellationToken);
            
            // Transition star counter to the number of stars achieved
            if (statsViewComponent != null)
            {
                // The star display is moved to the awarded count before GetStarWorldPositions
                // reads positions back for the flying animation.
                await statsViewComponent.TransitionToStarsAsync(stars).AttachExternalCancellation(cancellationToken);
            }
            
            // Small delay before stars fly
            await UniTask.Delay(500).AttachExternalCancellation(cancellationToken);
            
            // Process stars with flying animation
            if (stars > 0)
            {
                Debug.Log($"[GameFlow] Awarding {stars} stars");
                var playerStars = GameManager.Instance.PlayerStars.value;
                // Both counters grow by the award, so (10, 4) with 3 stars becomes (13, 7). The
                // write happens before the flying animation starts.
                GameManager.Instance.PlayerStars.value = (playerStars.TotalStars + stars, playerStars.AvailableStars + stars);
                
                // Animate stars flying from their current positions in StatsView
                if (statsViewComponent != null)
                {
                    Debug.Log("[GameFlow] Getting star positions from StatsView");
                    // Get the star icon positions where the displayed stars currently are
                    var starPositions = statsViewComponent.GetStarWorldPositions();
                    Debug.Log($"[GameFlow] Got {starPositions.Count} star positions");
                    
                    // Each missing piece is reported separately below. The stars are already
                    // awarded either way; only the animation is skipped.
                    if (starFlyingAnimation != null && starPositions.Count > 0)
                    {
                        Debug.Log("[GameFlow] Starting star flying animation");
                        
                        // Animate stars flying from those positions to the counter
                        await starFlyingAnimation.AnimateStarsFlyingAsync(starPositions).AttachExternalCancellation(cancellationToken);
                        
                        Debug.Log("[GameFlow] Star flying animation complete");
                    }
                    else
                    {
                        if (starFlyingAnimation == null)
                        {
                            Debug.LogWarning("[GameFlow] StarFlyingAnimation is null!");
                        }
                        if (starPositions.Count == 0)
                        {
                            Debug.LogWarning("[GameFlow] No star positions found!");
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("[GameFlow] statsViewComponent is null!");
                }

                
                Debug.Log($"[GameFlow] Player earned {stars} star(s)! Total: {GameManager.Instance.PlayerStars.value.TotalStars}");
            }
            else
            {
                Debug.Log("[GameFlow] No stars earned (0 stars)");
            }
            
            // Clear stars display (but keep element stats visible)
            if (statsViewComponent != null)
            {
                statsViewComponent.ClearStarsOnly();
            }
            
            // Wait for continue button
            await WaitForContinueButtonAsync().AttachExternalCancellation(cancellationToken);
            
            Debug.Log("[GameFlow] Evaluation Phase Complete");
        }

        private async UniTask RunCleanupPhaseAsync(CancellationToken cancellationToken)
        {
            Debug.Log("[GameFlow] Starting Cleanup Phase");
            
            // Hide customer dialogue
            customerView.HideDialogue();
            
            // Animate customer leaving
            await AnimateCustomerLeaveAsync().AttachExternalCancellation(cancellationToken);
            
            // Hide customer
            customerView.HideCustomer();
            
            // Reset mask
            AttachmentManager.Instance.ResetMask();
            
            // Reset customer requirements
            AttachmentManager.Instance.ResetCustomerRequirements();
            
            // Clear current customer
            GameManager.Instance.CurrentCustomer.value = null;
            
            // A one-second pause between one customer leaving and the next customer phase
            // starting.
            await UniTask.Delay(1000).AttachExternalCancellation(cancellationToken);
            
            Debug.Log("[GameFlow] Cleanup Phase Complete - Starting next round");
        }

        private async UniTask AnimateCustomerApproachAsync()
        {
            var customerObject = customerView.GetCustomerObject();
            // If there is no customer object or no RectTransform, the method completes at once
            // without animating, and the phase carries on.
            if (customerObject == null) return;

            var customerRect = customerObject.GetComponent<RectTransform>();
            if (customerRect != null)
            {
                // Customer comes from the left
                var startPos = new Vector2(-1500f, customerRect.anchoredPosition.y);
                // Only x changes. The customer is placed at x -1500 with its current y and then
                // eased to x 0 with OutExpo, which is fast at first and slow to settle.
                var targetPos = new Vector2(0f, customerRect.anchoredPosition.y);
                
                customerRect.anchoredPosition = startPos;
                
                await customerRect.DOAnchorPos(targetPos, customerApproachDuration)
                    .SetEase(Ease.OutExpo)
                    .AsyncWaitForCompletion()
                    .AsUniTask();
            }
        }

        private async UniTask AnimateCustomerLeaveAsync()
        {
            var customerObject = customerView.GetCustomerObject();
            if (customerObject == null) return;

            var customerRect = customerObject.GetComponent<RectTransform>();
            if (customerRect != null)
            {
                var currentPos = customerRect.anchoredPosition;
                // Leaves toward the same x -1500 that the approach starts from, starting from
                // wherever the customer currently is. InExpo makes it accelerate off screen.
                var leavePos = new Vector2(-1500f, currentPos.y);
                
                await customerRect.DOAnchorPos(leavePos, customerLeaveDuration)
                    .SetEase(Ease.InExpo)
                    .AsyncWaitForCompletion()
                    .AsUniTask();
            }
        }

        private async UniTask WaitForContinueButtonAsync()
        {
            // Without an assigned button, the wait becomes a fixed one-second delay so the loop
            // keeps advancing. Cancellation then comes only from the wrapper the caller attaches.
            if (continueButton == null)
            {
                Debug.LogWarning("[GameFlow] Continue button not assigned! Waiting 1 second instead.");
                await UniTask.Delay(1000);
                return;
            }

            // Show button
            _continueButtonPressed = new UniTaskCompletionSource();
            // The source exists before the button is shown, so a click during this wait always
            // reaches the current source. The button is hidden again once the source completes.
            continueButton.SetActive(true);
            
            Debug.Log("[GameFlow] Waiting for continue button...");
            
            // Wait for button click
            await _continueButtonPressed.Task;
            
            // Hide button
            continueButton.SetActive(false);
            Debug.Log("[GameFlow] Continue button pressed!");
        }

        [SerializeField] private RectTransform statsView;
        [SerializeField] private StatView statsViewComponent;
        [Header("Stats View Animation")]
        [SerializeField] private Vector2 statsViewMaskMakingPosition = new Vector2(-400f, 200f);
        [SerializeField] private float statsViewScalePunchAmount = 0.2f;
        [SerializeField] private float statsViewAnimationDuration = 0.5f;

        private Vector2 _statsViewOriginalPosition;
        private bool _statsViewPositionStored = false;

        private async UniTask AnimateStatsViewToMaskMakingAsync()
        {
            if (statsView == null)
            {
                Debug.LogWarning("[GameFlow] StatsView not assigned, skipping animation");
                return;
            }

            // Store original position if not already stored
            if (!_statsViewPositionStored)
            {
                // Captured once, in the first mask-making phase, and reused every round as the
                // position that AnimateStatsViewToCustomerPositionAsync returns to.
                _statsViewOriginalPosition = statsView.anchoredPosition;
                _statsViewPositionStored = true;
            }

            Debug.Log("[GameFlow] Animating stats view to mask making position");

            // Create sequence for scale punch + position move + scale return
            var sequence = DOTween.Sequence();
            
            // First scale up quickly (punch effect)
            sequence.Append(statsView.DOScale(1f + statsViewScalePunchAmount, statsViewAnimationDuration * 0.3f)
                .SetEase(Ease.OutQuad));
            
            // Move to new position
            sequence.Append(statsView.DOAnchorPos(statsViewMaskMakingPosition, statsViewAnimationDuration * 0.5f)
                .SetEase(Ease.OutCubic));
            
            // Scale back to normal
            sequence.Join(statsView.DOScale(1f, statsViewAnimationDuration * 0.2f)
                .SetEase(Ease.InOutQuad));

            // With the default 0.5 s, the view scales to 1.2 over 0.15 s. Then the 0.25 s move
            // runs alongside the 0.1 s scale back to 1, because Join starts with the last appended
            // tween. The total is 0.4 s.
            await sequence.AsyncWaitForCompletion().AsUniTask();
        }

        private async UniTask AnimateStatsViewToCustomerPositionAsync()
        {
            // If no position was ever stored, there is nothing to return to, and the method
            // completes immediately.
            if (statsView == null || !_statsViewPositionStored) return;

            Debug.Log("[GameFlow] Animating stats view back to customer position");

            // Animate back to original position
            await statsView.DOAnchorPos(_statsViewOriginalPosition, statsViewAnimationDuration)
                .SetEase(Ease.OutCubic)
                .AsyncWaitForCompletion()
                .AsUniTask();
        }

        private async UniTask WaitForSubmitButtonAsync()
        {
            // Falls back to a fixed five seconds of building time when no submit button is
            // assigned. Otherwise it follows the same pattern as the continue wait.
            if (submitButton == null)
            {
                Debug.LogWarning("[GameFlow] Submit button not assigned! Waiting 5 seconds instead.");
                await UniTask.Delay(5000);
                return;
            }

            _submitButtonPressed = new UniTaskCompletionSource();
            submitButton.SetActive(true);
            
            Debug.Log("[GameFlow] Waiting for submit button...");
            
            await _submitButtonPressed.Task;
            
            submitButton.SetActive(false);
            Debug.Log("[GameFlow] Submit button pressed!");
        }
    }
}
