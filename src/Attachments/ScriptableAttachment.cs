/*
 * Asset that describes one attachment type: its name, its description, the sprite placed on the
 * mask, the sprite shown in its slot, and its elegance, scare and humor stats.
 */
using UnityEngine;

namespace Attachments
{
    [CreateAssetMenu(fileName = "New Scriptable Attachment", menuName = "MaskMaker/Attachments/Scriptable Attachment")]
    public class ScriptableAttachment : ScriptableObject
    {
        [SerializeField] public string attachmentName;
        [TextArea(5, 20)]
        [SerializeField] public string description;
        [SerializeField] public Sprite sprite;
        [SerializeField] public Sprite containerSprite;
        [SerializeField] public AttachmentStats stats;
    }
    [System.Serializable]
    public struct AttachmentStats
    {
        public float elegance;
        public float scare;
        public float humor;
    }
}
