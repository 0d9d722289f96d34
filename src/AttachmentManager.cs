using System;
using System.Collections.Generic;
using Attachments;
using Customer;
using Mask;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

/// <summary>
/// Runs early so Instance is set in Awake before other scripts query it in theirs.
/// </summary>
[DefaultExecutionOrder(-100)]
public class AttachmentManager : Singleton<AttachmentManager>
{
    public Observable<AttachmentObject> CurrentlySelectedAttachment = new Observable<AttachmentObject>(null);
    public Observable<MaskObject> CurrentMask = new Observable<MaskObject>(null);

    // Grade system: Each 10 points = 1 grade level
    public const int PointsPerGrade = 10;
    public const int NumberOfGrades = 6; // 0-5 grades per stat

    [SerializeField] public AttachmentNeededStats currentlyNeededStats;

    [SerializeField] public AttachmentObject attachmentObjectPrefab;

    [SerializeField] public MaskObject maskPrefab;

    [SerializeField] public RectTransform maskParent;

    [SerializeField] public RectTransform attachmentTransferLayer;

    [SerializeField] private ScriptableCustomer[] customerPool;

    private MaskObject _lastMaskObject;
    private List<ScriptableCustomer> _customerBag = new List<ScriptableCustomer>();
    private int _currentCustomerIndex = 0;
    private ScriptableCustomer _lastPickedCustomer = null; // Track last customer to avoid repeats

    // Events for UI updates
    public event Action<MaskObject> OnMaskDataChanged;
    public event Action<AttachmentNeededStats> OnCustomerRequirementsChanged;

    private void OnEnable()
    {
        CurrentMask.onValueChanged += MaskChanged;
    }

    private void OnDisable()
    {
        CurrentMask.onValueChanged -= MaskChanged;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Creates a new attachment instance from a ScriptableAttachment
    /// </summary>
    /// <param name="attachmentData">The ScriptableAttachment to create from</param>
    /// <returns>The created AttachmentObject</returns>
    public static AttachmentObject CreateAttachmentInstance(ScriptableAttachment attachmentData)
    {
        var attachment = Instantiate(Instance.attachmentObjectPrefab, Instance.attachmentTransferLayer);
        attachment.Init(attachmentData);
        return attachment;
    }

    /// <summary>
    /// Generates random customer requirements based on difficulty points
    /// </summary>
    /// <param name="difficultyPoints">Difficulty used to pick the grade range of each stat</param>
    /// <returns>Generated requirements</returns>
    public AttachmentNeededStats GenerateCustomerRequirements(int difficultyPoints)
    {
        // Grade system: Each 10 points = 1 grade level (0-5 grades per stat)
        
        int avgGrade = Mathf.Clamp(difficultyPoints / 20, 0, 4); // 0-4 as average
        // The lower clamp bound keeps maxGrade above avgGrade, so each stat has at least two
        // possible grades. Example: 45 points gives avg 2, max 4; 5 points gives avg 0, max 1.
        int maxGrade = Mathf.Clamp(difficultyPoints / PointsPerGrade, avgGrade + 1, NumberOfGrades - 1); // 1-5
        
        // Distribute grades avgGrade-maxGrade among three stats
        int eleganceGrade = Random.Range(avgGrade, maxGrade + 1);
        int scareGrade = Random.Range(avgGrade, maxGrade + 1);
        int humorGrade = Random.Range(avgGrade, maxGrade + 1);
        
        // Convert grades to points (1 grade = 10 points)
        float elegancePoints = eleganceGrade * PointsPerGrade;
        float scarePoints = scareGrade * PointsPerGrade;
        float humorPoints = humorGrade * PointsPerGrade;
        
        // Randomly assign moreThan/lessThan for each stat
        // At higher difficulties, "more than" becomes more likely
        bool moreThanElegance = Random.value < Mathf.Clamp01(difficultyPoints / 100f) || Random.Range(0, 2) == 0;
        bool moreThanScare = Random.value < Mathf.Clamp01(difficultyPoints / 100f) || Random.Range(0, 2) == 0;
        bool moreThanHumor = Random.value < Mathf.Clamp01(difficultyPoints / 100f) || Random.Range(0, 2) == 0;
        
        // A "less than" requirement on grade 0 gets at least one grade
        if (eleganceGrade == 0 && !moreThanElegance)
        {
            // The grade variable stays 0 while the points change, so the max-grade check below
            // never sees this stat; the coin flip may turn it into "more than 10".
            elegancePoints = PointsPerGrade; // Ensure ≥ 1 grade
            moreThanElegance = Random.Range(0, 2) == 0; // 50/50
        }
        if (scareGrade == 0 && !moreThanScare)
        {
            scarePoints = PointsPerGrade;
            moreThanScare = Random.Range(0, 2) == 0;
        }
        if (humorGrade == 0 && !moreThanHumor)
        {
            humorPoints = PointsPerGrade;
            moreThanHumor = Random.Range(0, 2) == 0;
        }
        
        // Max grade stats default to "more than" (must be high)
        if (eleganceGrade == NumberOfGrades - 1 && !moreThanElegance)
        {
            // Only a "less than" on the top grade is rewritten, and it becomes "more than 40", one
            // grade lower than the 50 it replaces.
            elegancePoints = 40;
            moreThanElegance = true;
        }
        if (scareGrade == NumberOfGrades - 1 && !moreThanScare)
        {
            scarePoints = 40;
            moreThanScare = true;
        }
        if (humorGrade == NumberOfGrades - 1 && !moreThanHumor)
        {
            humorPoints = 40;
            moreThanHumor = true;
        }
        
        // Ensure at least one stat has "more than"
        if (!moreThanElegance && !moreThanScare && !moreThanHumor)
        {
            // Runs after both rewrites above, so it also covers the case where they left every
            // stat as "less than".
            int randomStat = Random.Range(0, 3);
            if (randomStat == 0) moreThanElegance = true;
            else if (randomStat == 1) moreThanScare = true;
            else moreThanHumor = true;
        }
        
        var requirements = new AttachmentNeededStats
        {
            moreThanElegance = moreThanElegance,
            elegance = elegancePoints,
            moreThanScare = moreThanScare,
            scare = scarePoints,
            moreThanHumor = moreThanHumor,
            humor = humorPoints
        };
        
        // Stored before the event fires so listeners reading currentlyNeededStats see the new
        // values.
        currentlyNeededStats = requirements;
        
        Debug.Log($"Generated requirements: E{(moreThanElegance ? "+" : "-")}{elegancePoints} S{(moreThanScare ? "+" : "-")}{scarePoints} H{(moreThanHumor ? "+" : "-")}{humorPoints}");
        OnCustomerRequirementsChanged?.Invoke(requirements);
        
        return requirements;
    }

    /// <summary>
    /// Gets a random customer using jigsaw pattern (shuffle bag, then cycle through all before repeating)
    /// </summary>
    /// <returns>A random ScriptableCustomer from the pool</returns>
    public ScriptableCustomer GetRandomCustomer()
    {
        if (customerPool == null || customerPool.Length == 0)
        {
            Debug.LogWarning("No customers in customer pool! Assign ScriptableCustomer assets to AttachmentManager.");
            return null;
        }
        
        // If bag is empty or we've used all customers, refill it
        if (_customerBag.Count == 0 || _currentCustomerIndex >= _customerBag.Count)
        {
            RefillCustomerBag();
        }
        
        // Pick next customer from the shuffled bag
        ScriptableCustomer customer = _customerBag[_currentCustomerIndex];
        _currentCustomerIndex++;
        // Read by RefillCustomerBag so the next shuffled bag does not open with this customer.
        _lastPickedCustomer = customer; // Remember this customer for next refill
        
        Debug.Log($"[AttachmentManager] Selected customer: {customer.name} ({_currentCustomerIndex}/{_customerBag.Count} in current bag)");
        
        return customer;
    }
    
    /// <summary>
    /// Refills the customer bag with all customers and shuffles them
    /// </summary>
    private void RefillCustomerBag()
    {
        _customerBag.Clear();
        _customerBag.AddRange(customerPool);
        
        // Shuffle the bag using Fisher-Yates algorithm
        for (int i = _customerBag.Count - 1; i > 0; i--)
        {
            // Upper bound is exclusive, so i itself is a valid pick; this keeps every permutation
            // equally likely.
            int randomIndex = Random.Range(0, i + 1);
            ScriptableCustomer temp = _customerBag[i];
            _customerBag[i] = _customerBag[randomIndex];
            _customerBag[randomIndex] = temp;
        }
        
        // Ensure the first customer isn't the same as the last one to prevent consecutive repeats
        if (_customerBag.Count > 1 && _lastPickedCustomer != null && _customerBag[0] == _lastPickedCustomer)
        {
            ScriptableCustomer temp = _customerBag[0];
            _customerBag[0] = _customerBag[1];
            _customerBag[1] = temp;
            Debug.Log($"[AttachmentManager] Swapped first customer to avoid repeat of {_lastPickedCustomer.name}");
        }
        
        _currentCustomerIndex = 0;
        
        Debug.Log($"[AttachmentManager] Refilled customer bag with {_customerBag.Count} customers (shuffled)");
    }

    /// <summary>
    /// Spawns a new mask object under the mask parent
    /// </summary>
    /// <returns>The created MaskObject</returns>
    public MaskObject CreateNewMask()
    {
        // Destroy old mask if exists
        if (CurrentMask.value != null)
        {
            // Destroy takes effect at frame end; CurrentMask is reassigned below, so MaskChanged
            // moves the list subscriptions to the new mask.
            Destroy(CurrentMask.value.gameObject);
        }

        if (maskPrefab != null && maskParent != null)
        {
            var mask = Instantiate(maskPrefab, maskParent);
            CurrentMask.value = mask;
            return mask;
        }
        
        Debug.LogWarning("MaskPrefab or MaskParent not assigned in AttachmentManager!");
        return null;
    }

    /// <summary>
    /// Checks if the mask meets customer requirements
    /// </summary>
    /// <param name="mask">The mask to check</param>
    /// <param name="totalStats">Output parameter with total stats calculated</param>
    /// <returns>True if mask satisfies requirements</returns>
    public bool DoesMaskMeetRequirements(MaskObject mask, out AttachmentStats totalStats)
    {
        // Assigned before the null check because an out parameter must be set on every return
        // path.
        totalStats = new AttachmentStats();
        
        if (mask == null)
        {
            return false;
        }
        
        // Calculate total stats from all equipped attachments
        foreach (AttachmentObject attachment in mask.EquippedAttachments)
        {
            // Assumes every equipped attachment has scriptableAttachment set.
            totalStats.elegance += attachment.scriptableAttachment.stats.elegance;
            totalStats.scare += attachment.scriptableAttachment.stats.scare;
            totalStats.humor += attachment.scriptableAttachment.stats.humor;
        }
        
        // Check if stats meet requirements
        bool eleganceValid = currentlyNeededStats.moreThanElegance 
            ? totalStats.elegance >= currentlyNeededStats.elegance 
            : totalStats.elegance < currentlyNeededStats.elegance;
            
        bool scareValid = currentlyNeededStats.moreThanScare 
            ? totalStats.scare >= currentlyNeededStats.scare 
            : totalStats.scare < currentlyNeededStats.scare;
            
        bool humorValid = currentlyNeededStats.moreThanHumor 
            ? totalStats.humor >= currentlyNeededStats.humor 
            : totalStats.humor < currentlyNeededStats.humor;
        
        return eleganceValid && scareValid && humorValid;
    }

    /// <summary>
    /// Calculates customer satisfaction rating (0-5)
    /// </summary>
    /// <param name="mask">The mask to evaluate</param>
    /// <param name="totalStats">Output parameter with total stats</param>
    /// <returns>Rating from 0-5</returns>
    public int CalculateCustomerSatisfaction(MaskObject mask, out AttachmentStats totalStats)
    {
        // Set first so the null-mask return still yields zero stats.
        totalStats = new AttachmentStats();
        
        if (mask == null)
        {
            return 0;
        }
        
        // Calculate total stats from all equipped attachments
        foreach (AttachmentObject attachment in mask.EquippedAttachments)
        {
            totalStats.elegance += attachment.scriptableAttachment.stats.elegance;
            totalStats.scare += attachment.scriptableAttachment.stats.scare;
            totalStats.humor += attachment.scriptableAttachment.stats.humor;
        }
        
        // Calculate individual stat scores (-1.0 to 1.0)
        float eleganceScore = CalculateStatScore(totalStats.elegance, currentlyNeededStats.elegance, currentlyNeededStats.moreThanElegance);
        float scareScore = CalculateStatScore(totalStats.scare, currentlyNeededStats.scare, currentlyNeededStats.moreThanScare);
        float humorScore = CalculateStatScore(totalStats.humor, currentlyNeededStats.humor, currentlyNeededStats.moreThanHumor);
        
        // Average the scores and map to 0-5 range
        float averageScore = (eleganceScore + scareScore + humorScore) / 3f;
        
        // Map from [-1, 1] to [0, 5]
        int rating = Mathf.RoundToInt(((averageScore + 1f) / 2f) * 5f);
        
        // Extra guard; the mapped value already lies within 0 to 5 while every score stays in [-1,
        // 1].
        return Mathf.Clamp(rating, 0, 5);
    }
    
    /// <summary>
    /// Calculates how well a stat matches the requirement
    /// </summary>
    /// <param name="actualValue">The actual stat value</param>
    /// <param name="requiredValue">The required stat value</param>
    /// <param name="moreThan">True if we want more than, false if we want less than</param>
    /// <returns>Score from -1.0 (bad) to 1.0 (good)</returns>
    private float CalculateStatScore(float actualValue, float requiredValue, bool moreThan)
    {
        if (moreThan)
        {
            // Want more than required value
            if (actualValue >= requiredValue)
            {
                // How much over? (bonus points but capped)
                float bonus = actualValue - requiredValue;
                // Any met requirement scores exactly 1 because the result is clamped; the bonus
                // term cannot raise it.
                return Mathf.Clamp01(1f + (bonus / 20f)); // +20 over = 2.0, capped at 1.0
            }
            else
            {
                // Partial credit for how close we got
                return actualValue / Mathf.Max(requiredValue, 1f) * 0.5f;
            }
        }
        else
        {
            // Want less than required value
            if (actualValue < requiredValue)
            {
                // How much under?
                float bonus = requiredValue - actualValue;
                // Staying under starts at 0.8 and reaches 1 at 4 points under.
                return Mathf.Clamp01(0.8f + (bonus / 20f)); // Less is better here
            }
            else
            {
                // How much over?
                float penalty = (actualValue - requiredValue) / 20f;
                return Mathf.Clamp(-penalty, -1f, 0f); // Negative scale
            }
        }
    }

    /// <summary>
    /// Resets and destroys the current mask
    /// </summary>
    public void ResetMask()
    {
        if (CurrentMask.value != null)
        {
            Destroy(CurrentMask.value.gameObject);
            // Setting null calls MaskChanged, which notifies the UI with null.
            CurrentMask.value = null;
        }
    }

    /// <summary>
    /// Clears customer requirements (when leaving the mask station)
    /// </summary>
    public void ResetCustomerRequirements()
    {
        // With every flag false and every value 0, DoesMaskMeetRequirements fails any mask, since
        // no total is below 0 when stats are non-negative.
        currentlyNeededStats = new AttachmentNeededStats
        {
            elegance = 0,
            scare = 0,
            humor = 0,
            moreThanElegance = false,
            moreThanScare = false,
            moreThanHumor = false
        };
        
        OnCustomerRequirementsChanged?.Invoke(currentlyNeededStats);
    }

    /// <summary>
    /// Handles mask changes and subscribes to attachment events
    /// </summary>
    /// <param name="newMask">The new active mask</param>
    private void MaskChanged(MaskObject newMask)
    {
        // Compares with the last non-null mask; _lastMaskObject is not cleared on null, so a later
        // null repeats the unsubscribe, which is harmless for delegate removal.
        if (_lastMaskObject == newMask) return;
        
        // Unsubscribe from old mask
        if (_lastMaskObject != null)
        {
            // Unsubscribing stops a destroyed mask's list from raising updates through this
            // manager.
            _lastMaskObject.EquippedAttachments.ItemAdded -= OnMaskAttachmentChanged;
            _lastMaskObject.EquippedAttachments.ItemRemoved -= OnMaskAttachmentChanged;
        }
        
        // Subscribe to new mask
        if (newMask != null)
        {
            newMask.EquippedAttachments.ItemAdded += OnMaskAttachmentChanged;
            newMask.EquippedAttachments.ItemRemoved += OnMaskAttachmentChanged;
            _lastMaskObject = newMask;
        }
        
        // Notify UI that mask data changed
        OnMaskDataChanged?.Invoke(newMask);
    }

    /// <summary>
    /// Called when attachments are added or removed from the mask
    /// </summary>
    private void OnMaskAttachmentChanged(ObservableList<AttachmentObject> sender, ListChangedEventArgs<AttachmentObject> e)
    {
        // Notify UI that mask data changed (for real-time updates)
        OnMaskDataChanged?.Invoke(CurrentMask.value);
    }
}
