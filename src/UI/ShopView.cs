/*
 * Shows and hides a shop panel and fills it with one prefab instance per item from ShopManager.
 * Start wires the open and close buttons, subscribes RefreshShop to the manager's update event
 * (removed again in OnDestroy) and hides the panel. Each refresh destroys the previous item views
 * and rebuilds them from the manager's current items. Opening fades the panel in and can be
 * awaited; hiding fades it out and then deactivates it.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Managers;
using Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ShopView : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private GameObject shopPanel;
        [SerializeField] private Transform shopItemContainer;
        [SerializeField] private GameObject shopItemPrefab;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button openButton;
        
        [Header("Animation")]
        [SerializeField] private float panelFadeDuration = 0.3f;
        [SerializeField] private CanvasGroup panelCanvasGroup;
        
        /// <summary>
        /// Instances created by the last refresh; they are owned here and destroyed on the next
        /// one.
        /// </summary>
        private List<GameObject> _itemViews = new();

        private void Start()
        {
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(HideShop);
            }

            if (openButton != null)
            {
                // Button listeners cannot await, so the returned task is discarded with Forget.
                openButton.onClick.AddListener(() => ShowShopAsync().Forget());
            }
            
            // The subscription is made only if the manager exists at Start; otherwise the view
            // never hears OnShopUpdated.
            if (ShopManager.HasInstance)
            {
                ShopManager.Instance.OnShopUpdated += RefreshShop;
            }
            
            if (shopPanel != null)
            {
                shopPanel.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (ShopManager.HasInstance)
            {
                ShopManager.Instance.OnShopUpdated -= RefreshShop;
            }
        }

        public async UniTask ShowShopAsync()
        {
            if (shopPanel != null)
            {
                shopPanel.SetActive(true);
            }
            
            // The panel is activated before refreshing, and the items are rebuilt on every open.
            RefreshShop();
            
            if (panelCanvasGroup != null)
            {
                // A running hide fade is killed, so its completion cannot deactivate the panel.
                // Alpha is reset to zero first so the fade always starts from invisible, even if a
                // hide fade was cut short.
                DOTween.Kill(panelCanvasGroup);
                panelCanvasGroup.alpha = 0;
                await panelCanvasGroup.DOFade(1, panelFadeDuration)
                    .SetEase(Ease.OutQuad)
                    .AsyncWaitForCompletion()
                    .AsUniTask();
            }
        }

        public void HideShop()
        {
            if (panelCanvasGroup != null)
            {
                // With a canvas group the panel stays active until the fade ends; without one it
                // is hidden at once.
                panelCanvasGroup.DOFade(0, panelFadeDuration)
                    .SetEase(Ease.InQuad)
                    .OnComplete(() =>
                    {
                        if (shopPanel != null)
                        {
                            shopPanel.SetActive(false);
                        }
                    });
            }
            else if (shopPanel != null)
            {
                shopPanel.SetActive(false);
            }
        }

        private void RefreshShop()
        {
            // Old views are destroyed before the manager check, so with no manager the list ends
            // up empty.
            foreach (var itemView in _itemViews)
            {
                Destroy(itemView);
            }
            _itemViews.Clear();

            if (!ShopManager.HasInstance)
            {
                return;
            }

            var availableItems = ShopManager.Instance.GetAvailableItems();
            
            foreach (var item in availableItems)
            {
                if (shopItemPrefab != null && shopItemContainer != null)
                {
                    var itemView = Instantiate(shopItemPrefab, shopItemContainer);
                    SetupItemView(itemView, item);
                    _itemViews.Add(itemView);
                }
            }
        }

        private void SetupItemView(GameObject itemView, ShopItem item)
        {
            // Child parts are found by name and any missing part is skipped, so a prefab may leave
            // out, for example, the description.
            var nameText = itemView.transform.Find("NameText")?.GetComponent<TextMeshProUGUI>();
            var costText = itemView.transform.Find("CostText")?.GetComponent<TextMeshProUGUI>();
            var descriptionText = itemView.transform.Find("DescriptionText")?.GetComponent<TextMeshProUGUI>();
            var purchaseButton = itemView.transform.Find("PurchaseButton")?.GetComponent<Button>();
            var purchasedOverlay = itemView.transform.Find("PurchasedOverlay")?.gameObject;

            if (nameText != null)
            {
                nameText.text = item.attachment.name;
            }

            if (costText != null)
            {
                costText.text = $"{item.starCost} ★";
            }

            if (descriptionText != null)
            {
                descriptionText.text = item.description;
            }

            if (purchaseButton != null)
            {
                // Clearing listeners first keeps handlers from stacking on the button; the button
                // is enabled only when the item is not yet purchased and the manager says it is
                // affordable.
                purchaseButton.onClick.RemoveAllListeners();
                purchaseButton.onClick.AddListener(() => OnPurchaseClicked(item));
                purchaseButton.interactable = !item.isPurchased && ShopManager.Instance.CanAfford(item);
            }

            if (purchasedOverlay != null)
            {
                purchasedOverlay.SetActive(item.isPurchased);
            }
        }

        private void OnPurchaseClicked(ShopItem item)
        {
            // Success only logs here; the list changes only when RefreshShop runs.
            if (ShopManager.Instance.TryPurchaseItem(item))
            {
                Debug.Log($"Successfully purchased {item.attachment.name}!");
            }
        }
    }
}
