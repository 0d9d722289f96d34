/*
 * Spawns a centred row of star prefabs that pop in one after another, and reports their world
 * positions so they can serve as start points for the flying-star animation. Each ShowStarsAsync
 * call clears the previous row first.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StarDisplayView : MonoBehaviour
    {
        [Header("Star Visuals")]
        [SerializeField] private GameObject starPrefab;
        [SerializeField] private Transform starContainer;
        [SerializeField] private float starSpacing = 60f;
        
        [Header("Animation")]
        [SerializeField] private float starPopDelay = 0.15f;
        [SerializeField] private float starPopDuration = 0.3f;
        [SerializeField] private float starPopScale = 1.2f;
        
        private List<GameObject> _activeStars = new();

        public async UniTask ShowStarsAsync(int starCount)
        {
            ClearStars();
            
            for (int i = 0; i < starCount; i++)
            {
                var star = Instantiate(starPrefab, starContainer);
                var rectTransform = star.GetComponent<RectTransform>();
                
                // Centres the row on the container: with 3 stars and spacing 60, i = 0, 1, 2 gives
                // -60, 0 and 60; with 2 stars it gives -30 and 30.
                var xOffset = (i - (starCount - 1) / 2f) * starSpacing;
                rectTransform.anchoredPosition = new Vector2(xOffset, 0);
                
                star.transform.localScale = Vector3.zero;
                _activeStars.Add(star);
                
                // The pop takes two halves of starPopDuration: it overshoots to starPopScale, then
                // settles back to 1.
                star.transform.DOScale(starPopScale, starPopDuration * 0.5f)
                    .SetEase(Ease.OutBack)
                    .OnComplete(() =>
                    {
                        star.transform.DOScale(1f, starPopDuration * 0.5f)
                            .SetEase(Ease.InOutQuad);
                    });
                
                // The await staggers the stars, so the task finishes one delay after the last star
                // starts; with 0.15 s and 3 stars that is about 0.45 s.
                await UniTask.Delay((int)(starPopDelay * 1000f));
            }
        }

        public List<Vector3> GetStarWorldPositions()
        {
            var positions = new List<Vector3>();
            foreach (var star in _activeStars)
            {
                // Destroyed stars are skipped, so fewer positions than active stars can be
                // returned.
                if (star != null)
                {
                    var worldPos = star.transform.position;
                    positions.Add(worldPos);
                    Debug.Log($"[StarDisplay] Star at world position: {worldPos}");
                }
            }
            
            Debug.Log($"[StarDisplay] Returning {positions.Count} star positions from {_activeStars.Count} active stars");
            return positions;
        }

        public void ClearStars()
        {
            foreach (var star in _activeStars)
            {
                Destroy(star);
            }
            _activeStars.Clear();
        }
    }
}
