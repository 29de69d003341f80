/*
 * Handles the one-time code step of login. It sends the typed code together with the email stored
 * by the login screen to the verify endpoint. A reply that carries both tokens stores them in
 * Player.Data along with a user id read from the access token, saves, and loads the home scene.
 * The back button returns to the login scene.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VerifyManager : MonoBehaviour
{
    [SerializeField] private TMP_InputField verifyInputField;
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private Button backButton;
    
    void Start()
    {
        backButton.onClick.AddListener(OnBackButtonClicked);
    }
    
    public void OnVerify()
    {
        string otp = verifyInputField.text;
        string email = Player.Data.Email;
        
        // Only the length is checked, so any four characters pass, not just digits.
        if (string.IsNullOrEmpty(otp) || otp.Length != 4)
        {
            errorText.color = Color.red;
            errorText.text = "Enter 4-digit OTP";
            return;
        }

        errorText.color = Color.white;
        errorText.text = "Verifying...";

        string json = APIs.CreateJson(
            "otp", otp,
            "email", email
        );

        StartCoroutine(APIs.PostAPI(APIs.Verify_OTP, (success, response) =>
        {
            if (success)
            {
                APIResponses.VerifyResponse tokenData = JsonUtility.FromJson<APIResponses.VerifyResponse>(response);
                
                // A reply missing either token counts as a failure even though the request itself
                // succeeded.
                if (!string.IsNullOrEmpty(tokenData.refreshToken) &&
                    !string.IsNullOrEmpty(tokenData.accessToken))
                {
                    Player.Data.AccessToken = tokenData.accessToken;
                    Player.Data.RefreshToken = tokenData.refreshToken;
                    Player.Data.UserId = ExtractUserIdFromToken(tokenData.accessToken);
                    errorText.color = Color.white;
                    errorText.text = "Verified! Logging in...";
                
                    // Save is called only after both tokens and the user id have been assigned.
                    PlayerInformation.Save();
                
                    StartCoroutine(SceneLoad(SceneList.Home));
                    return;
                }
                
                errorText.color = Color.red;
                errorText.text = "Problem...";
                return;
            }
            
            errorText.color = Color.red;
            errorText.text = response;
            return;
        }, "", json));
    }
    
    
    /// <summary>
    /// Target type for the token's payload JSON; of all the claims, only these two fields are read.
    /// </summary>
    [Serializable]
    private class JwtPayload
    {
        public string userId;
        public string sub;
    }
    
    public void RemoveErrorText()
    {
        errorText.text = "";
    }

    /// <summary>
    /// Reads the user id from the token's middle segment. Any exception on the way, such as bad
    /// base64 or bad JSON, returns "unknown", and so does a token with fewer than two segments.
    /// </summary>
    private string ExtractUserIdFromToken(string jwtToken)
    {
        try
        {
            // JWT format: header.payload.signature
            string[] parts = jwtToken.Split('.');
            if (parts.Length < 2)
            {
                return "unknown";
            }

            // Decode payload (need to add padding for Base64)
            string payload = parts[1];
            // Turns base64url into base64, then pads the length to a multiple of four for
            // Convert.FromBase64String. A 22-character payload gets padding 2, so "==" is appended.
            // A 24-character payload gives 4, which is skipped.
            payload = payload.Replace('-', '+').Replace('_', '/');
            int padding = 4 - (payload.Length % 4);
            if (padding != 4)
            {
                payload += new string('=', padding);
            }

            // A 21-character payload gets "===" appended, which FromBase64String rejects, so the
            // catch returns "unknown".
            byte[] decodedBytes = Convert.FromBase64String(payload);
            string json = System.Text.Encoding.UTF8.GetString(decodedBytes);

            JwtPayload claims = JsonUtility.FromJson<JwtPayload>(json);

            // Prefers userId, falls back to sub, and returns "unknown" when both are null.
            return claims.userId ?? claims.sub ?? "unknown";
        }
        catch
        {
            return "unknown";
        }
    }
    
    private void OnBackButtonClicked()
    {
        // The login scene loads one frame after the click.
        StartCoroutine(SceneLoad(SceneList.Login));
    }
    
    private IEnumerator SceneLoad(string sceneName)
    {
        yield return null;
        SceneManager.LoadScene(sceneName);
    }
}
