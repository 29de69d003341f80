/*
 * Keeps a single UIManager alive across scene loads and provides methods that load scenes by
 * literal name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class UIManager : MonoBehaviour
{
    //Singleton Method
    private static UIManager _instance;
    /// <summary>
    /// Logs an error and returns null when no UIManager has run Awake yet.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            // LOG TO FIND OUT WHICH SCRIPT IS NOT READY 
            if (_instance == null)
            {
                Debug.LogError("UIManager is NULL");
            }
            return _instance;
        }
    }

    private void Awake()
    {
        // A later instance destroys itself and returns before replacing _instance, so the first
        // one is the one kept.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;

        DontDestroyOnLoad(gameObject);
    }
    
    public void OpenHome() => SceneManager.LoadScene("Home");
    public void OpenLobby() => SceneManager.LoadScene("Lobby");
    public void OpenSettings() => SceneManager.LoadScene("Settings");
    public void OpenServer() => SceneManager.LoadScene("Server");
    public void OpenClient() => SceneManager.LoadScene("GameMap");

}
