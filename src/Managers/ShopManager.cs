/*
 * Sells the serialized shop items for stars held in GameManager.PlayerStars. TryPurchaseItem
 * checks the purchased flag and the balance, deducts the cost, marks the item, then raises
 * OnItemPurchased followed by OnShopUpdated. CanAfford runs the same balance check without buying.
 * ResetPurchases clears every flag but refunds no stars.
 */
using System.Collections.Generic;
using System.Linq;
using Attachments;
using Shop;
using UnityEngine;

namespace Managers
{
    public class ShopManager : Singleton<ShopManager>
    {
        [SerializeField] private List<ShopItem> availableItems = new List<ShopItem>();
        
        public event System.Action<ShopItem> OnItemPurchased;
        public event System.Action OnShopUpdated;

        /// <summary>
        /// Returns the live list, not a copy. GetUnpurchasedItems builds a new filtered list on
        /// each call.
        /// </summary>
        public List<ShopItem> GetAvailableItems() => availableItems;
        
        public List<ShopItem> GetUnpurchasedItems()
        {
            return availableItems.Where(item => !item.isPurchased).ToList();
        }

        public bool TryPurchaseItem(ShopItem item)
        {
            if (item.isPurchased)
            {
                Debug.LogWarning("Item already purchased!");
                return false;
            }

            var playerStars = GameManager.Instance.PlayerStars.value;
            // An equal balance is enough to buy. For example, (13, 7) with a cost of 5 becomes
            // (13, 2); TotalStars stays put, so difficulty derived from it does not drop.
            if (playerStars.AvailableStars < item.starCost)
            {
                Debug.LogWarning($"Not enough stars! Need {item.starCost}, have {playerStars.AvailableStars}");
                return false;
            }

            // Spend stars
            GameManager.Instance.PlayerStars.value = (playerStars.TotalStars, playerStars.AvailableStars - item.starCost);
            
            // Mark as purchased
            item.isPurchased = true;
            
            OnItemPurchased?.Invoke(item);
            OnShopUpdated?.Invoke();
            
            Debug.Log($"Purchased {item.attachment.name} for {item.starCost} stars!");
            return true;
        }

        public bool CanAfford(ShopItem item)
        {
            return GameManager.Instance.PlayerStars.value.AvailableStars >= item.starCost;
        }

        public void ResetPurchases()
        {
            foreach (var item in availableItems)
            {
                item.isPurchased = false;
            }
            OnShopUpdated?.Invoke();
        }
    }
}
