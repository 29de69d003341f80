/*
 * Drives the character-selection screen. On start it puts a random placeholder in the name field,
 * then loads two things from the server in parallel: the player's profile, which can replace that
 * name, and the character list. Each active character gets a button built from a prefab under the
 * content transform. Pressing a button posts the chosen id together with the current name field. A
 * successful choice stores the character in Player.Data.CharacterDetail, which the home screen
 * reads, and loads the home scene. The rest of the file declares serializable classes that
 * JsonUtility fills from server JSON by matching field names to keys.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

public class CharacterManager : MonoBehaviour
{
     
 
    [Header("UI References")]
    [SerializeField] TMP_InputField playerName;
    public TextMeshProUGUI statusText;
    [SerializeField] CharacterButton characterButtonPrefab;
    [SerializeField] Transform content;
    [SerializeField] private Button backButton;
    [SerializeField] private ServerInfoResponse serverInfoResponse;
    /// <summary>
    /// Overwritten by FetchUserProfile whenever the profile request succeeds.
    /// </summary>
    [SerializeField] PlayerProfiles playerProfiles;


    void Start()
    {
        // Random.Range with int arguments excludes the upper bound, so the placeholder runs from
        // Player_1111 to Player_9998. It stays only if the profile request fails or returns no
        // name.
        playerName.text = "Player_" + UnityEngine.Random.Range(1111, 9999);
        // Both requests start here without waiting on each other, so either callback may run
        // first. The profile callback only touches the name field, and the character callback only
        // touches the list and the status text.
        FetchUserProfile();
        FetchCharacterDetails();

        backButton.onClick.AddListener(OnBackButtonClicked);
    }

    void FetchUserProfile()
    {
        // The access token goes in the last argument. On failure nothing is changed, so the
        // placeholder name remains.
        StartCoroutine(APIs.GetAPI(APIs.UserProfile, (success, response) =>
        {
            if (success)
            {
                // Parse the response
                playerProfiles = JsonUtility.FromJson<PlayerProfiles>(response);

                // Safety checks to avoid NullReference
                if (playerProfiles != null &&
                    playerProfiles.profile != null &&
                    !string.IsNullOrEmpty(playerProfiles.profile.name))
                {
                    // Set UI safely
                    playerName.text = playerProfiles.profile.name;
                }

                Debug.Log("Profile Loaded: " + response);
            }
        },Player.Data.AccessToken));
    }


    void FetchCharacterDetails()
    {
        statusText.text = "Loading characters...";

        StartCoroutine(APIs.GetAPI(APIs.Characters, (success, response) =>
        {
            if (success)
            {
                // JsonUtility cannot parse a top-level JSON array, so the array response is
                // wrapped in an object whose key matches CharacterResponse.characters. For
                // example, [{...},{...}] becomes {"characters":[{...},{...}]}.
                string wrappedResponse = "{\"characters\":" + response + "}";
                CharacterResponse characterResponse = JsonUtility.FromJson<CharacterResponse>(wrappedResponse);
                Debug.Log(wrappedResponse);

                foreach (var character in characterResponse.characters)
                {
                    // Inactive characters get no button, so they cannot be chosen from this
                    // screen.
                    if (character.isActive)
                    {
                        CharacterButton button = Instantiate(characterButtonPrefab, content);
                        // In C# 5 and later the foreach variable is a fresh variable per
                        // iteration, so each button's callback chooses its own character rather
                        // than the last one in the list.
                        button.SetData(character, () => ChooseCharacters(character));
                    }
                }
                statusText.text = "Choose your character";
            }
            else
            {
                statusText.text = "Failed to load characters";
                Debug.Log("Token failed");
                Debug.Log(response);
            }
        }, ""));
    }

    void ChooseCharacters(CharacterDetail character)
    {
        statusText.text = "Choosing Character: " + character.name;

        // The body pairs the character id with whatever is in the name field at press time, so
        // edits made to the field before pressing are what get sent.
        string json = APIs.CreateJson("id", character._id , "name" , playerName.text);
        StartCoroutine(APIs.PostAPI(APIs.Choose_Character, (success, response) =>
        {
            if (success)
            {
                // Stored only after the server accepts, so HomeManager, which checks this value at
                // start, sees a character only once the choice is confirmed.
                Player.Data.CharacterDetail = character;
                StartCoroutine(SceneLoad(SceneList.Home));
            }
            else
            {
                statusText.color = Color.red;
                statusText.text = "Failed to choose character";
                Debug.Log(response);
            }
        },Player.Data.AccessToken, json));
    }

    IEnumerator SceneLoad(string sceneName)
    {
        
        // Waiting one frame lets the calling callback or click handler finish before the current
        // scene is unloaded.
        yield return null;
        SceneManager.LoadScene(sceneName);
    }

    public void OnBackToHome()
    {
        StartCoroutine(SceneLoad(SceneList.Home));
    }

    private void OnBackButtonClicked()
    {
        StartCoroutine(SceneLoad(SceneList.Home));
    }

    [System.Serializable]
    private class CharacterList
    {
        public APIResponses.CharacterResponse[] characters;
    }
}

[System.Serializable]
public class Profile
{
    public string _id;
    public string characterId;
    public string userId;
    public string name;
    public DateTime createdAt;
    public DateTime updatedAt;
    public int __v;
}

[System.Serializable]
public class PlayerProfiles
{
    public Profile profile;
}

[System.Serializable]
public class CharacterResponse
{
    /// <summary>
    /// Filled from the wrapped array built in FetchCharacterDetails.
    /// </summary>
    public List<CharacterDetail> characters;
}

[System.Serializable]
public class ServerInfoResponse
{
    public Game game;
    public List<CharacterDetail> characters;
    public List<BuildingDetail> buildings;
    public List<InventoryItem> inventory;
    public List<GlobalConfig> globalConfig;
}

[System.Serializable]
public class GlobalConfig
{
    public string _id;
    public string key;
    public float value;
    public string valueType;
    public DateTime createdAt;
    public DateTime updatedAt;
    public int __v;
}

[System.Serializable]
public class InventoryAbilityKey
{
    public float value;
    public string description;
}
[System.Serializable]
public class InventoryAbilityData
{
    public InventoryAbilityKey Key1;
    public InventoryAbilityKey Key2;
    public InventoryAbilityKey Key3;
    public InventoryAbilityKey Key4;
}

[System.Serializable]
public class InventoryAbilityItem
{
    public string abilityName;
    public InventoryAbilityData abilityData;
}

[System.Serializable]
public class InventoryItem
{
    public string _id;
    public string name;
    public int attack;
    public int health;
    public int range;
    public int duration;
    public int round;
    public int storageCost;
    public int purchaseCost;
    public List<InventoryAbilityItem> abilities;
    public bool isActive;
    public string createdAt;
    public string updatedAt;
    public int __v;
}

[System.Serializable]
public class BuildingDetail
{
    public string _id;
    public float health;
    public float attack;
    public int storage;
    public int level;
    public string name;
    public bool isActive;
    public int __v;
}

[System.Serializable]
public class Game
{
    public Teams teams;
    public string _id;
    public string saltKey;
    public string createdByLobby;
    public string creatorId;
    public List<PlayerInfo> players;
    public int totalPlayers;
    public bool completed;
    public string createdAt;
    public string updatedAt;
    public int __v;
}

[System.Serializable]
public class Teams
{
    public List<TeamPlayer> teamA;
    public List<TeamPlayer> teamB;
}

[System.Serializable]
public class _0
{
    public string description;
    public V1 v1;
    public V2 v2;
    public V3 v3;
    public V4 v4;
}

[System.Serializable]
public class CharacterAbilities
{
    public _0 _0;
}

[System.Serializable]
public class CharacterInventory
{
    public int capacity;
    public int freeCapacity;
    public string _id;
}

[System.Serializable]
public class CharacterMovement
{
    public int walkSpeed;
    public int sprintSpeed;
    public int strafeSpeed;
    public int acceleration;
    public int deceleration;
    public int rotationSpeed;
    public int jumpHeight;
    public int moveSpeed;
}

[System.Serializable]
public class CharacterDetail
{
    /// <summary>
    /// Deserialized from each element of the character list. isActive decides whether a button is
    /// shown, _id and name are used when it is chosen, and attackType is what HomeManager checks to
    /// decide that a character is set.
    /// </summary>
    public CharacterMovement movement;
    public int attackDamage;
    public int inventoryCapacity;
    public List<string> inventoriesCanUse;
    public List<string> inventoriesCanCraft;
    public CharacterAbilities CharacterAbilities;
    public string _id;
    public int health;
    public int maxHealth;
    public bool isActive;
    public bool isStun;
    public string tribe;
    public List<string> availableRole;
    public int moveSpeed;
    public string attackType;
    public int attackRange;
    public int level;
    public List<Shield> shield;
    public bool isVisible;
    public int activeShield;
    public int vision;
    public int target;
    public int weight;
    public CharacterInventory inventory;
    public List<string> buildingsCanBuild;
    public List<string> buildingsCanUse;
    public List<string> artifactsCanUse;
    public List<string> artifactsCanCraft;
    public List<string> resourcesCanCraft;
    public DateTime createdAt;
    public DateTime updatedAt;
    public int __v;
    public string name;
    public string weapon;
}
[System.Serializable]
public class BuildingAbilities
{
    public Magic Magic;
}

[System.Serializable]
public class Magic
{
    public int Every_Shot_Deals_Damage;
}

[System.Serializable]
public class Shield
{
    public int reductionValue;
    public string alterType;
    public string shape;
    public int weight;
    public string _id;
}

[System.Serializable]
public class V1
{
    public string key;
    public object value;
}

[System.Serializable]
public class V2
{
    public string key;
    public object value;
}

[System.Serializable]
public class V3
{
    public object key;
    public object value;
}

[System.Serializable]
public class V4
{
    public object key;
    public object value;
}
