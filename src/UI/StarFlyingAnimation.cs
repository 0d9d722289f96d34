/*
 * Flies one temporary star from each given world position to the star counter's position along a
 * curved path, then destroys it. Star i waits i times delayBetweenStars before starting, and all
 * stars then fly at the same time. The returned task completes when every star has arrived. The
 * stars are created as children of this object, which needs a RectTransform.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace UI
{
    public class StarFlyingAnimation : MonoBehaviour
    {
        [Header("Star Prefab")]
        [SerializeField] private GameObject flyingStarPrefab;
        
        [Header("Target")]
        [SerializeField] private StarCounterView starCounter;
        
        [Header("Animation Settings")]
        [SerializeField] private float flyDuration = 0.8f;
        [SerializeField] private float delayBetweenStars = 0.1f;
        [SerializeField] private float arcHeight = 200f;
        [SerializeField] private Ease flyEase = Ease.InOutQuad;
        
        [Header("Parent Canvas")]
        [SerializeField] private Canvas canvas;
        
        private RectTransform _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            if (_rectTransform == null)
            {
                Debug.LogError("[StarFlying] This component requires a RectTransform! Add it to a UI GameObject.");
            }
            
            if (canvas == null)
            {
                canvas = GetComponentInParent<Canvas>();
            }
        }

        public async UniTask AnimateStarsFlyingAsync(List<Vector3> startPositions)
        {
            if (flyingStarPrefab == null)
            {
                Debug.LogError("[StarFlying] Flying star prefab not assigned!");
                return;
            }
            
            if (starCounter == null)
            {
                Debug.LogError("[StarFlying] StarCounter not assigned!");
                return;
            }
            
            if (startPositions == null || startPositions.Count == 0)
            {
                Debug.LogWarning("[StarFlying] No start positions provided!");
                return;
            }
            
            // The target is read once, so the stars head to where the counter was when the
            // animation began.
            var counterPosition = starCounter.GetStarCounterPosition();
            Debug.Log($"[StarFlying] Starting animation for {startPositions.Count} stars to position {counterPosition}");
            
            var animations = new List<UniTask>();
            
            for (var i = 0; i < startPositions.Count; i++)
            {
                Debug.Log($"[StarFlying] Star {i} starting from position {startPositions[i]}");
                // The tasks start immediately and are awaited together, not one by one, so the
                // stars overlap in flight.
                animations.Add(AnimateSingleStarAsync(startPositions[i], counterPosition, i));
            }
            
            await UniTask.WhenAll(animations);
            
            Debug.Log($"[StarFlying] All {startPositions.Count} stars completed animation");
        }

        private async UniTask AnimateSingleStarAsync(
            Vector3 startWorldPos,
            Vector3 endWorldPos,
            int index)
        {
            // With 0.1 s spacing, star 3 waits 300 ms before it appears.
            await UniTask.Delay((int)(delayBetweenStars * index * 1000f));
            
            Debug.Log($"[StarFlying] Creating flying star {index} at world position {startWorldPos}");
            
            var flyingStar = Instantiate(flyingStarPrefab, transform);
            var rectTransform = flyingStar.GetComponent<RectTransform>();
            
            if (rectTransform == null)
            {
                Debug.LogError("[StarFlying] Flying star prefab must have a RectTransform!");
                Destroy(flyingStar);
                return;
            }
            
            // Setting the world position places the star at its source regardless of this object's
            // own anchors.
            flyingStar.transform.position = startWorldPos;
            
            Debug.Log($"[StarFlying] Flying star {index} instantiated at screen position {rectTransform.anchoredPosition}, starting animation to {endWorldPos}");
            
            // The middle point is raised by arcHeight on the y axis: from (0,0,0) to (400,0,0)
            // with arcHeight 200, it is (200,200,0).
            var midPoint = (startWorldPos + endWorldPos) / 2;
            midPoint.y += arcHeight;
            
            var path = new Vector3[] { startWorldPos, midPoint, endWorldPos };
            
            Debug.Log($"[StarFlying] Path: {startWorldPos} -> {midPoint} -> {endWorldPos}");
            
            // A CatmullRom path through the three points gives a smooth arc; 10 is the path
            // resolution.
            await flyingStar.transform.DOPath(
                path,
                flyDuration,
                PathType.CatmullRom,
                PathMode.Full3D,
                10
            )
            .SetEase(flyEase)
            .AsyncWaitForCompletion()
            .AsUniTask();
            
            Debug.Log($"[StarFlying] Star {index} reached target, destroying");
            // Each star destroys itself on arrival, so none remain once the whole task completes.
            Destroy(flyingStar);
        }
    }
}
