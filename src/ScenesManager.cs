using UnityEngine;
using UnityEngine.SceneManagement;

public class ScenesManager : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 跳转场景
    /// </summary>
    /// <param name="index">场景的 index</param>
    public void toScene(int index)
    {
        // Loads by build-settings index, replacing the current scene.
        SceneManager.LoadScene(index);
    }
}
