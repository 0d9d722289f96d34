/*
 * Builds a mask from three UI Image layers. On Start, each layer gets a random sprite from its
 * list, and SetMaskSprite can later pick the mask layer's sprite by index. The mask also owns
 * EquippedAttachments, an observable list whose add and remove events are handled only while the
 * component is enabled. The handlers log the GameObject name of the attachment involved.
 */
using Attachments;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Mask
{
    public class MaskObject : MonoBehaviour
    {
        [SerializeField] private Image maskImage;
        [SerializeField] private Image eyesImage;
        [SerializeField] private Image mouthsImage;

        [SerializeField] private List<Sprite> maskSprites;
        [SerializeField] private List<Sprite> eyeSprites;
        [SerializeField] private List<Sprite> mouthSprites;

        [SerializeField] public RectTransform appliedAttachmentRoot;

        /// <summary>
        /// Created at field initialisation so the list already exists when OnEnable subscribes.
        /// StatView reads this list to sum the stats of the equipped attachments.
        /// </summary>
        public ObservableList<AttachmentObject> EquippedAttachments = new ObservableList<AttachmentObject>();


        private void Start()
        {
            // An empty list leaves that layer's sprite unchanged. The integer Random.Range
            // excludes its upper bound, so a count of 3 gives an index of 0, 1 or 2.
            if (maskSprites.Count > 0)
            {
                maskImage.sprite = maskSprites[UnityEngine.Random.Range(0, maskSprites.Count)];
            }

            if (eyeSprites.Count > 0)
            {
                eyesImage.sprite = eyeSprites[UnityEngine.Random.Range(0, eyeSprites.Count)];
            }

            if (mouthSprites.Count > 0)
            {
                mouthsImage.sprite = mouthSprites[UnityEngine.Random.Range(0, mouthSprites.Count)];
            }
        }
        public void SetMaskSprite(int index)
        {
            // Any index outside 0 to Count-1, including negative ones, only logs a warning and
            // keeps the current sprite.
            if (index >= 0 && index < maskSprites.Count)
            {
                maskImage.sprite = maskSprites[index];
            }
            else
            {
                Debug.LogWarning("Invalid mask sprite index");
            }
        }

        private void OnEnable()
        {
            // Subscribe to the ItemAdded event
            EquippedAttachments.ItemAdded += OnAttachmentEquipped;
            // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled mask from
            // reacting to list changes. It also avoids adding the handlers twice when the mask is
            // enabled again.
            EquippedAttachments.ItemRemoved += OnAttachmentUnequipped;
        }

        private void OnDisable()
        {
            // Unsubscribe to clean up
            EquippedAttachments.ItemAdded -= OnAttachmentEquipped;
            EquippedAttachments.ItemRemoved -= OnAttachmentUnequipped;
        }

        private void OnAttachmentEquipped(ObservableList<AttachmentObject> sender, ListChangedEventArgs<AttachmentObject> e)
        {
            // Respond to the attachment being added
            Debug.Log("Attachment equipped: " + e.item.gameObject.name);
        }

        private void OnAttachmentUnequipped(ObservableList<AttachmentObject> sender, ListChangedEventArgs<AttachmentObject> e)
        {
            // Respond to the attachment being removed
            Debug.Log("Attachment unequipped: " + e.item.gameObject.name);
        }
    }
}
