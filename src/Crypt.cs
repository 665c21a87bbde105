using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Saves the game data in PlayerPrefs, every value encrypted (AES, key and IV fixed here), so saves
/// can not simply be edited. Keys stay plain.
/// </summary>
public class Crypt : MonoBehaviour
{
    private static Crypt instance;

    private static readonly byte[] cryptKey = Encoding.UTF8.GetBytes("Kn1ghtsPP-Tabletop-RPG-SaveKey!!");   //32 bytes: AES-256
    private static readonly byte[] cryptIV = Encoding.UTF8.GetBytes("Pen&Paper-Dice20");                    //16 bytes

    public static Crypt Instance
    {
        get
        {
            // Scenes without a Crypt object (the splash) get one
            if (instance == null)
                instance = new GameObject("Crypt").AddComponent<Crypt>();
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void setPlayerPrefs(string key, string value)
    {
        PlayerPrefs.SetString(key, Encrypt(value));
    }

    public string getPlayerPrefs(string key)
    {
        return getPlayerPrefs(key, string.Empty);
    }

    public string getPlayerPrefs(string key, string defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
            return defaultValue;
        return Decrypt(PlayerPrefs.GetString(key));
    }

    public int getPlayerPrefsInt(string key)
    {
        return getPlayerPrefsInt(key, "0");
    }

    public int getPlayerPrefsInt(string key, string defaultValue)
    {
        return int.Parse(getPlayerPrefs(key, defaultValue));
    }

    public bool hasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public void deleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// Writes the saved data to disk now
    /// </summary>
    public void TrySaveData()
    {
        PlayerPrefs.Save();
    }

    private static string Encrypt(string value)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = cryptKey;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), cryptIV));
        }
    }

    private static string Decrypt(string value)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = cryptKey;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(value), cryptIV));
        }
    }
}
