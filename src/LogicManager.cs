/*
 * Handles the email step of login. It validates the typed email, posts it to the login endpoint,
 * and on success stores it in Player.Data and loads the verification scene, where VerifyManager
 * reads it back. On failure, the server's response text is shown in red.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogicManager : MonoBehaviour 
{
    [SerializeField] private TMP_InputField emailInputField;
    [SerializeField] private TMP_Text errorText;
    
    private void Start()
    {
        
    }

    public void OnSubmitLogin()
    {
        string email = emailInputField.text;
        // The only checks are that the email is non-empty and contains '@', so "a@" passes.
        if (string.IsNullOrEmpty(email) || !email.Contains("@"))
        {
            errorText.color = Color.red;
            errorText.text = "Please enter valid email";
            return;
        }
        
        errorText.color = Color.white;
        errorText.text = "Sending OTP...";
        
        string json = APIs.CreateJson(
            "email", email
        );
        
        StartCoroutine(APIs.PostAPI(APIs.Login, (success, response) =>
        {
            if (success)
            {
                Player.Data.Email = email;
                errorText.color = Color.white;
                errorText.text = "OTP sent to email!";
                StartCoroutine(SceneLoad(SceneList.Verification));
                return;
            }

            errorText.color = Color.red;
            errorText.text = response;
            return;
        }, "", json));
    }

    public void RemoveErrorText()
    {
        errorText.text = "";
    }
    
    private IEnumerator SceneLoad(string sceneName)
    {
        yield return null;
        // The scene loads one frame after the success text is set.
        SceneManager.LoadScene(sceneName);
    }
}
