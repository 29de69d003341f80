/*
 * Runs the home screen. At start it shows the chosen character's name or a prompt, sets a 60 fps
 * target and frees the cursor; its public handlers switch scenes or start a match. Starting a
 * match posts the stored character id, then requests matchmaking once that request has returned,
 * and loads the queue scene when a match is found.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;

public class HomeManager : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] TMP_Text characterChoose;
    [SerializeField] TMP_Text statusText;
    [SerializeField] TMP_Dropdown fpsDropDown;


    void Start()
    {
        // A character counts as chosen only when it exists and has a non-empty attackType. A
        // detail whose attackType is null or empty shows the prompt instead.
        if(Player.Data.CharacterDetail == null || string.IsNullOrEmpty(Player.Data.CharacterDetail.attackType))
        {
            characterChoose.text = "Choose Character";
        }
        else
            characterChoose.text = Player.Data.CharacterDetail.name;

        Application.targetFrameRate = 60;
        Cursor.lockState = CursorLockMode.None;
    }

    public void ChangeFPS()
    {
        Debug.Log(int.Parse(fpsDropDown.captionText.text));
        // The dropdown's caption text is parsed directly as the frame rate, so the options must be
        // plain integers such as 30 or 60.
        Application.targetFrameRate = int.Parse(fpsDropDown.captionText.text);
    }



    public void onCharacterSelect()
    {
        StartCoroutine(SceneLoad(SceneList.CharacterScene));
    }

    public void onLobbySelect()
    {
        StartCoroutine(SceneLoad(SceneList.Lobby));
    }

    public void OnStartMatch()
    {
        StartCoroutine(StartMatchSequence());
    }


    public void onLogout()
    {
        SceneManager.LoadScene(SceneList.Login);
    }

    IEnumerator AutoNavigateToCharacterSelection()
    {
        yield return new WaitForSeconds(1.5f);
        onCharacterSelect();
    }
    

    IEnumerator StartMatchSequence()
    {

        string json = APIs.CreateJson("id", Player.Data.CharacterDetail._id);
        statusText.text = "Selecting character...";
        // Yielding the request enumerator runs it to completion inside this coroutine, so
        // matchmaking is not sent until the selection request has returned.
        yield return APIs.PostAPI("game/chooseCharacter", (success, response) =>
        {
            if (!success)
            {
                statusText.text = "Failed to select character";
                Debug.LogError("Character selection failed: " + response);
            }
        }, Player.Data.AccessToken, json);

        statusText.text = "Finding match...";
        yield return APIs.PostAPI("game/matchmaking/findAMatch", (success, response) =>
        {
            if (success)
            {
                statusText.text = "Match found! Starting game...";
                StartCoroutine(SceneLoad(SceneList.Queue)); 
            }
            else
            {
                statusText.text = "Failed to find match";
                Debug.LogError("Matchmaking failed: " + response);
            }
        }, Player.Data.AccessToken, "{}");
    }

    IEnumerator SceneLoad(string sceneName)
    {
        yield return null;
        SceneManager.LoadScene(sceneName);
    }
  
}
