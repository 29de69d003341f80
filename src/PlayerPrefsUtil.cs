using UnityEngine;

/// <summary>
/// 클라이언트별 독립적인 PlayerPrefs 관리 유틸리티
/// --clientIndex 인자에 따라 별도로 데이터 저장
/// </summary>
public static class PlayerPrefsUtil
{
    /// <summary>
    /// 현재 클라이언트의 인덱스 가져오기
    /// --clientIndex=N 인자 파싱
    /// </summary>
    private static string GetClientSuffix()
    {
        // Arguments are read again on every call, so each key access parses them anew.
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            // Matching ignores case, and the first matching argument wins.
            if (args[i].ToLower().StartsWith("--clientindex="))
            {
                // Only the text between the first and second '=' is kept, so "--clientIndex=3"
                // tags keys with "3", and an empty value tags them with an empty suffix.
                return args[i].Split('=')[1];
            }
        }

        // --clientIndex가 없으면 LoadTest 체크
        foreach (var arg in args)
        {
            // This runs only when no clientIndex is given, and it matches any argument containing
            // "loadtest", in any case and at any position.
            if (arg.ToLower().Contains("loadtest"))
            {
                return "LoadTest";
            }
        }

        return "Main"; // 기본값
    }

    /// <summary>
    /// String 저장
    /// </summary>
    public static void SetString(string key, string value)
    {
        string suffix = GetClientSuffix();
        // Client 2's "volume" key becomes "volume_2". Every accessor must build the key this same
        // way to reach the same entry.
        string clientKey = $"{key}_{suffix}";
        PlayerPrefs.SetString(clientKey, value);
        PlayerPrefs.Save();
        Debug.Log($"[PlayerPrefs] {clientKey} saved");
    }

    /// <summary>
    /// String 읽기
    /// </summary>
    public static string GetString(string key)
    {
        string suffix = GetClientSuffix();
        string clientKey = $"{key}_{suffix}";
        // A missing key yields an empty string, which the typed getters fail to parse, so they
        // return their default.
        string value = PlayerPrefs.GetString(clientKey);
        Debug.Log($"[PlayerPrefs] Reading {clientKey}");
        return value;
    }

    /// <summary>
    /// Int 저장
    /// </summary>
    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString());
    }

    /// <summary>
    /// Int 읽기
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0)
    {
        string value = GetString(key);
        // Values are stored as text, so a key written by SetFloat as "1.5" fails here and yields
        // the default.
        return int.TryParse(value, out int result) ? result : defaultValue;
    }

    /// <summary>
    /// Float 저장
    /// </summary>
    public static void SetFloat(string key, float value)
    {
        SetString(key, value.ToString());
    }

    /// <summary>
    /// Float 읽기
    /// </summary>
    public static float GetFloat(string key, float defaultValue = 0f)
    {
        string value = GetString(key);
        return float.TryParse(value, out float result) ? result : defaultValue;
    }

    /// <summary>
    /// Bool 저장
    /// </summary>
    public static void SetBool(string key, bool value)
    {
        SetString(key, value.ToString());
    }

    /// <summary>
    /// Bool 읽기
    /// </summary>
    public static bool GetBool(string key, bool defaultValue = false)
    {
        string value = GetString(key);
        return bool.TryParse(value, out bool result) ? result : defaultValue;
    }

    /// <summary>
    /// 특정 키 삭제
    /// </summary>
    public static void DeleteKey(string key)
    {
        string suffix = GetClientSuffix();
        string clientKey = $"{key}_{suffix}";
        PlayerPrefs.DeleteKey(clientKey);
        PlayerPrefs.Save();
        Debug.Log($"[PlayerPrefs] Deleted key: {clientKey}");
    }

    /// <summary>
    /// 키 존재 여부 확인
    /// </summary>
    public static bool HasKey(string key)
    {
        string suffix = GetClientSuffix();
        string clientKey = $"{key}_{suffix}";
        bool exists = PlayerPrefs.HasKey(clientKey);
        Debug.Log($"[PlayerPrefs] Key {clientKey} exists: {exists}");
        return exists;
    }

    /// <summary>
    /// 현재 클라이언트의 모든 데이터 삭제
    /// </summary>
    public static void ClearCurrentClientData()
    {
        string suffix = GetClientSuffix();
        string[] allKeys = GetAllKeys();

        int cleared = 0;
        foreach (var key in allKeys)
        {
            if (key.EndsWith($"_{suffix}"))
            {
                PlayerPrefs.DeleteKey(key);
                cleared++;
            }
        }

        PlayerPrefs.Save();
        Debug.Log($"[PlayerPrefs] Cleared {cleared} keys for client: {suffix}");
    }

    /// <summary>
    /// 모든 클라이언트의 모든 데이터 삭제 (개발/테스트용)
    /// </summary>
    public static void ClearAllData()
    {
        // This removes every stored key, including those of other clients and untagged ones.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Debug.Log("[PlayerPrefs] Cleared ALL data for ALL clients");
    }

    /// <summary>
    /// 모든 키 목록 가져오기 (디버깅용)
    /// 주의: Unity PlayerPrefs API 제한으로 완전한 구현 불가
    /// </summary>
    private static string[] GetAllKeys()
    {
        Debug.LogWarning("[PlayerPrefs] GetAllKeys not fully implemented - use known keys");
        return new string[0];
    }
}
