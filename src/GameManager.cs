using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's settings as the main menu leaves them.
/// </summary>
public class GameManager : MonoBehaviour {
    public static GameManager Instance;
    public string GType = "offline";
    public int howManyPlayers = 1;
    public bool isAnimating;

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// 0 offline; online the seat that the game server gave, -1 while there is none.
    /// </summary>
    public int GetPlayerSeat() {
        if (GType == "online") {
            return GameServer.Instance.seat;
        }
        return 0;
    }

    public void BackToLobby(string message) {
        SceneManager.LoadScene("Main Menu");
    }
}
