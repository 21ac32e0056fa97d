/*
 * Main menu: it saves the chosen mode and the mute flag to PlayerPrefs, where the game scene reads
 * them in its Start, and loads the mode, rank and about scenes by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 开始菜单界面 GameManager
/// </summary>
public class StartGameManager : MonoBehaviour
{
    public bool isMuted = false;
    public Toggle toggleMute;

	// Use this for initialization
	void Start ()
    {
        // A missing key counts as not muted.
        if (PlayerPrefs.HasKey("Mute") && PlayerPrefs.GetInt("Mute") == 1)
        {
            isMuted = true;
            toggleMute.isOn = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Pushes the flag to BGMManager every frame, so a toggle change reaches the music on the
        // next frame.
        BGMManager.instance.Mute(isMuted);

        if(Input.GetKeyDown(KeyCode.P))
        {
            ClearPlayerPrefs();
        }
    }

    public void ToClassic()
    {
        PlayerPrefs.SetString("GameMode", "Classic");
        SceneManager.LoadScene("02-classic");
    }

    public void ToTimer()
    {
        PlayerPrefs.SetString("GameMode", "Timer");
        SceneManager.LoadScene("03-timer");
    }

    public void ToEndless()
    {
        PlayerPrefs.SetString("GameMode", "Endless");
        SceneManager.LoadScene("04-endless");
    }

    public void ToRank()
    {
        SceneManager.LoadScene("05-rank");
    }

    public void ToAboutUs()
    {
        SceneManager.LoadScene("06-aboutUs");
    }

    public void Mute()
    {
        // Stores 1 or 0 so that GameManagerMainAD can mute its own audio sources on start.
        isMuted = toggleMute.isOn;
        if (!isMuted)
        {
            PlayerPrefs.SetInt("Mute", 0);
        }
        else
        {
            PlayerPrefs.SetInt("Mute", 1);
        }

    }

    public void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }
}
