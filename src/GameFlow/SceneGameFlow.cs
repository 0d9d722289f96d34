/*
 * Slides the RectTransform this sits on horizontally whenever GameManager's game state changes. By
 * default it moves to x 620 for Customer and to x -750 for any other state, over one second with
 * InOutExpo easing. Awake caches the transform, Start subscribes to GameState.onValueChanged, and
 * OnDestroy unsubscribes and kills any running tween.
 */
using DG.Tweening;
using Managers;
using UnityEngine;

namespace GameFlow
{
    public class SceneGameFlow : MonoBehaviour
    {
        public float customerPosition = 620;
        public float maskMakingPosition = -750;
        public float transitionLength = 1;

        private RectTransform _rectTransform;
        private Tween _currentTween;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            if (GameManager.HasInstance)
            {
                GameManager.Instance.GameState.onValueChanged += OnGameStateChanged;
            }
            else
            {
                Debug.LogWarning("SceneGameFlow: GameManager instance not found.");
            }
        }
        
        private void OnDestroy()
        {
            if (GameManager.HasInstance)
            {
                GameManager.Instance.GameState.onValueChanged -= OnGameStateChanged;
            }
            _currentTween?.Kill();
        }
        
        private void OnGameStateChanged(GameState newState)
        {
            Debug.Log($"[SceneGameFlow] {gameObject.name}: Game state changed to {newState}");
            // Killing the previous tween first stops two tweens from driving the same anchor when
            // the state flips mid-slide; the new tween starts from wherever the panel currently
            // is.
            _currentTween?.Kill();
            var position = newState == GameState.Customer ? customerPosition : maskMakingPosition;
            _currentTween = _rectTransform.DOAnchorPosX(position, transitionLength).SetEase(Ease.InOutExpo);
        }
    }
}
