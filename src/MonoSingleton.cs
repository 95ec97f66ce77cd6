using UnityEngine;

/// <summary>
/// Any class that inherits from this class will have a singleton behavior
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T m_Instance = null;
    
    public static T Instance
    {
        get
        {
            // If an instance already exists, return the instance
            if ((object)m_Instance != null)
            {
                return m_Instance;
            }
            
            // If there are no instance, find the object in the scene 
            m_Instance = FindObjectOfType(typeof(T)) as T;
            if (m_Instance == null)
            {
                // Create a new object
                m_Instance = (new GameObject(typeof(T).ToString(), typeof(T))).GetComponent<T>();
                
                if (m_Instance == null)
                    FC.Debug.LogError("MonoSingleton: Problem during the creation of " + typeof(T).ToString());			
            }
            
            return m_Instance;
        }
    }
    
    protected virtual void Awake()
    {
        // Only the first instance registers and persists across scene loads; later ones stay but
        // are not returned.
        if (m_Instance == null || m_Instance == this)
        {
            // We don't destroy object upon load
            m_Instance = this as T;
            DontDestroyOnLoad(gameObject);
        }
    }

    protected virtual void OnApplicationQuit()
    {
        // Release reference on exit
        m_Instance = null;
    }
}
