using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Attachments;
using Mask;
using Managers;
using Cysharp.Threading.Tasks;

namespace Customer
{
    /// <summary>
    /// Builds the customer's spoken lines from a ScriptableCustomer and the requirement values
    /// passed to Init; until Init runs, the dialogue getters return "".
    /// </summary>
    public class Customer : MonoBehaviour
    {
        [SerializeField] private Image customerImage;
        [SerializeField] private TextMeshProUGUI dialogueText;
        [SerializeField] private GameObject speechBubble;

        // Customer request data
        private ScriptableCustomer _scriptableCustomer;
        private AttachmentNeededStats _requirements;

        /// <summary>
        /// Initialize the customer with their scriptable data and requirements
        /// </summary>
        public void Init(ScriptableCustomer data, AttachmentNeededStats requirements)
        {
            _scriptableCustomer = data;
            _requirements = requirements;

            // Set customer sprite
            if (customerImage != null && data.customerSprite != null)
            {
                customerImage.sprite = data.customerSprite;
            }

            // Display initial dialogue
            string initialDialogue = GetInitialDialogue();
            // Init must run after the sprite and data are stored, because the dialogue is built
            // from _scriptableCustomer and _requirements.
            DisplayDialogue(initialDialogue);
        }

        /// <summary>
        /// Get a random general dialogue line + stat-specific dialogue
        /// </summary>
        public string GetInitialDialogue()
        {
            // Guards against use before Init; the result is then an empty string rather than an
            // exception.
            if (_scriptableCustomer == null)
                return "";

            // Get random general line
            string generalLine = GetRandomLine(_scriptableCustomer.generalDialogueLines);

            // Get stat-specific dialogue
            string statLine = GetContextualStatDialogue();

            // Either part can be "" when its list is empty, which leaves a lone blank line next to
            // the other part.
            return generalLine + "\n" + statLine;
        }

        /// <summary>
        /// Get dialogue based on their highest/most important requirement
        /// </summary>
        private string GetContextualStatDialogue()
        {
            // Find the most important stat requirement
            float maxRequirement = Mathf.Max(_requirements.elegance, _requirements.scare, _requirements.humor);
            // Divides by ten and rounds to the nearest whole number, e.g. 27 gives 2.7, which
            // rounds to 3 and lands in the mid grade. Mathf.RoundToInt rounds halves to even, so
            // 25 gives 2 (low) while 35 gives 4 (mid).
            int gradeLevel = Mathf.RoundToInt(maxRequirement / AttachmentManager.PointsPerGrade);

            // Determine grade (0-2) based on requirement value
            int grade = gradeLevel <= 2 ? 0 : (gradeLevel <= 4 ? 1 : 2);

            // Pick dialogue from the highest stat requirement
            DialogueSet dialogueSet;
            // Exact float equality is reliable here because maxRequirement is one of these three
            // values. On a tie, elegance wins over scare, and scare wins over humor.
            if (_requirements.elegance == maxRequirement)
            {
                dialogueSet = _scriptableCustomer.eleganceDialogue;
            }
            else if (_requirements.scare == maxRequirement)
            {
                dialogueSet = _scriptableCustomer.scareDialogue;
            }
            else
            {
                dialogueSet = _scriptableCustomer.humorDialogue;
            }

            // DialogueSet is a struct, so a null line list inside it falls through to
            // GetRandomLine, which returns "".
            return GetRandomLineFromDialogueSet(dialogueSet, grade);
        }

        /// <summary>
        /// Get reaction dialogue after submission (satisfied or unsatisfied)
        /// </summary>
        public string GetReactionDialogue(bool satisfied)
        {
            if (_scriptableCustomer == null)
                return "";

            if (!satisfied)
            {
                return GetRandomLine(_scriptableCustomer.unsatisfiedLines);
            }
            else
            {
                return GetRandomLine(_scriptableCustomer.satisfiedLines);
            }
        }

        /// <summary>
        /// Display dialogue text
        /// </summary>
        public void DisplayDialogue(string text)
        {
            if (dialogueText != null)
            {
                dialogueText.text = text;
                // Showing the bubble is tied to setting text, so the bubble only appears when
                // dialogueText is assigned.
                ShowDialogue();
            }
        }

        /// <summary>
        /// Hide dialogue bubble
        /// </summary>
        public void HideDialogue()
        {
            // When a bubble exists it is hidden as a whole; otherwise only the text object is
            // hidden.
            if (speechBubble != null)
            {
                speechBubble.SetActive(false);
            }
            else if (dialogueText != null)
            {
                dialogueText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Show dialogue bubble
        /// </summary>
        public void ShowDialogue()
        {
            if (speechBubble != null)
            {
                speechBubble.SetActive(true);
            }
            else if (dialogueText != null)
            {
                dialogueText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Helper to get random line from a list
        /// </summary>
        private string GetRandomLine(System.Collections.Generic.List<string> lines)
        {
            if (lines == null || lines.Count == 0)
                return "";

            // Random.Range with int arguments excludes the upper bound, so the index always stays
            // within the list.
            return lines[Random.Range(0, lines.Count)];
        }

        /// <summary>
        /// Helper to get random line from dialogue set based on grade (0=Low, 1=Mid, 2=High)
        /// </summary>
        private string GetRandomLineFromDialogueSet(DialogueSet set, int gradeLevel)
        {
            // Grades outside 0 to 2 fall back to the high lines.
            System.Collections.Generic.List<string> linesList = gradeLevel switch
            {
                0 => set.lowGradeLines,
                1 => set.midGradeLines,
                2 => set.highGradeLines,
                _ => set.highGradeLines
            };

            return GetRandomLine(linesList);
        }
    }
}
