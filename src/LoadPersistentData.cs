using UnityEngine;

/// <summary>
/// The saved settings: the sound switch and the best score of each level in each mode.
/// </summary>
public class LoadPersistentData
{
    public int SoundOn; //1开 0关，未保存过时为1

    public LoadPersistentData()
    {
        SoundOn = PlayerPrefs.GetInt("SoundOn", 1);
    }

    public void SetSoundOn(bool on)
    {
        SoundOn = on ? 1 : 0;
        PlayerPrefs.SetInt("SoundOn", SoundOn);
        PlayerPrefs.Save();
    }

    public bool SetNormalModeMaxScore(int level, int score)
    {
        return set_max_score("NormalModeMaxScore" + level, score);
    }

    public bool SetFastModeMaxScore(int level, int score)
    {
        return set_max_score("FastModeMaxScore" + level, score);
    }

    /// <summary>
    /// Saves the score only when it beats the saved best, and says whether it did.
    /// </summary>
    private bool set_max_score(string key, int score)
    {
        if (score <= PlayerPrefs.GetInt(key, 0))
            return false;
        PlayerPrefs.SetInt(key, score);
        PlayerPrefs.Save();
        return true;
    }
}
