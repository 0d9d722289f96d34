using UnityEngine;

// Singleton pattern for MonoBehaviour
// Usage: public class MyManager : Singleton<MyManager>
// Access: MyManager.Instance.DoSomething()
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }
    public static bool HasInstance => Instance != null;

    public bool dontDestroyOnLoadEnabled = true;

    // Awake to set the instance
    // Call base.Awake() in derived classes if you override Awake
    protected virtual void Awake()
    {
        // If instance already exists and it's not this, destroy this GameObject
        if (Instance != null && Instance != this)
        {
            // Destroys the whole GameObject, not just this component, so duplicates bring their
            // other components down too.
            Destroy(gameObject);
            return;
        }

        // Set instance
        Instance = this as T;

        // Don't destroy on load
        if (dontDestroyOnLoadEnabled)
        {
            // Only works on root GameObjects; a child instance is still destroyed with its scene.
            DontDestroyOnLoad(gameObject);
        }
    }

    // Clean up reference when destroyed
    protected virtual void OnDestroy()
    {
        // Guards against a duplicate's destruction clearing the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
