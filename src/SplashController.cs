using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Splash 界面控制类
/// </summary>
public class SplashController : MonoBehaviour
{
    public float waitTime = 2f;
    // Use this for initialization
    IEnumerator Start()
    {
        // This wait runs on scaled time, and after waitTime seconds the scene at build index 1
        // loads.
        yield return new WaitForSeconds(waitTime);
        SceneManager.LoadScene(1);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
