/*
 * Debug aid that, on a pointer click on this object, logs every UI raycast hit under the pointer
 * with its object name, raycaster module and world position, and then names the first hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DebugLayer
{
    public class DebugLayer : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private UnityEngine.UI.Image image;

        public void OnPointerClick(PointerEventData eventData)
        {
            var results = new System.Collections.Generic.List<RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);

            // With no hits it hides the assigned image, if any, and stops. RaycastAll sorts its
            // results, so results[0] is the hit the event system ranks first.
            if (results.Count == 0)
            {
                Debug.Log("No raycast hits");
                if (image != null) 
                {
                    image.gameObject.SetActive(false);
                }
                return;
            }

            for (int i = 0; i < results.Count; i++)
            {
                var r = results[i];
                Debug.Log($"Hit {i}: {r.gameObject.name} (module={r.module}, worldPosition={r.worldPosition})");
            }

            var firstHit = results[0];
            Debug.Log("First hit: " + firstHit.gameObject.name);
        }
    }
}
