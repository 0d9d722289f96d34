/*
 * Serializable shop entry: an attachment with its star price, purchased flag and description.
 */
using System;
using UnityEngine;
using Attachments;

namespace Shop
{
    [Serializable]
    public class ShopItem
    {
        public ScriptableAttachment attachment;
        public int starCost;
        public bool isPurchased;
        [TextArea]
        public string description;
    } 
}
