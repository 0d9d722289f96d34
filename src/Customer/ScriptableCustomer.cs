/*
 * Asset for one customer type, holding its name, sprite and dialogue lists. Default lines are
 * filled in, so a new asset already has text for every case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Customer
{
    [CreateAssetMenu(fileName = "New Customer", menuName = "MaskMaker/Customer/Scriptable Customer")]
    public class ScriptableCustomer : ScriptableObject
    {
        public string customerName = "Customer";
        public Sprite customerSprite;

        /// <summary>
        /// Customer picks one of these at random and puts it on the line above the stat line.
        /// </summary>
        [TextArea(2, 5)]
        public List<string> generalDialogueLines = new List<string>
        {
            "Hello! I need a mask.",
            "Good day! I'm looking for something special."
        }; // Random general lines at game start

        /// <summary>
        /// Customer uses the set for its highest requirement, and ties go to elegance first, then
        /// scare. The grade is the requirement divided by PointsPerGrade and rounded: 2 or less
        /// gives low, 3 or 4 gives mid, and anything higher gives high. For example, a requirement
        /// of three times PointsPerGrade rounds to 3, which selects midGradeLines.
        /// </summary>
        public DialogueSet eleganceDialogue = new DialogueSet
        {
            lowGradeLines = new List<string> { "I need something simple and elegant." },
            midGradeLines = new List<string> { "Looking for decent elegance." },
            highGradeLines = new List<string> { "I want the most ELEGANT mask!" }
        };
        public DialogueSet scareDialogue = new DialogueSet
        {
            lowGradeLines = new List<string> { "Just a bit spooky will do." },
            midGradeLines = new List<string> { "I need something scary!" },
            highGradeLines = new List<string> { "Make it TERRIFYING!" }
        };
        public DialogueSet humorDialogue = new DialogueSet
        {
            lowGradeLines = new List<string> { "Something slightly amusing." },
            midGradeLines = new List<string> { "I want something funny!" },
            highGradeLines = new List<string> { "Make it HILARIOUS!" }
        };

        /// <summary>
        /// GetReactionDialogue draws from this list or from unsatisfiedLines; a null or empty list
        /// yields an empty string.
        /// </summary>
        [TextArea(2, 5)]
        public List<string> satisfiedLines = new List<string>
        {
            "Perfect! This is exactly what I wanted!",
            "Wonderful work! Here's your payment."
        }; // When they get what they want

        [TextArea(2, 5)]
        public List<string> unsatisfiedLines = new List<string>
        {
            "This won't do at all...",
            "Not what I was looking for. I'll go elsewhere."
        }; // When they don't get what they want
    }
}
