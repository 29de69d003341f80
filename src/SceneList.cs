/// <summary>
/// Scene names passed to SceneManager.LoadScene, so each string must match a scene name in the
/// build.
/// </summary>
public static class SceneList
{
    public static string Init = "Init";
    public static string Login = "Login";
    public static string Verification = "Verify";
    public static string Home = "Home";
    public static string Queue = "Queue";

    public static string PlayerMovement = "PlayerMovement";
    public static string CharacterScene = "CharacterScene";
    public static string Lobby = "Lobby";
    public static string LobbyManagers = "LobbyManagers";
}
