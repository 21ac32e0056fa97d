/*
 * Runs one round of a find-the-odd-colour grid game. Start reads the mode and mute flag from
 * PlayerPrefs and draws the first grid. Each correct tap goes through RedrawPanel, which scores,
 * clears the grid and draws a larger one. A wrong tap or a Classic timeout goes to ShowADPanel,
 * which pauses time and offers Reborn (optionally after a TGSDK ad) or GiveUp. When no revive is
 * left, GameOver stores the per-mode high score, which CheckName, SetName and Upload then send as
 * a GameScore row to a Bmob table.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using cn.bmob.io;
using cn.bmob.api;
using cn.bmob.http;
using cn.bmob.response;
using cn.bmob.exception;
using Together;

public class GameManagerMainAD : MonoBehaviour
{
    public Text scoreText, finalScoreText, highestScoreText, infoText, nameText, errorText;
    public Slider timerSlider;
    public GameObject GridHolder, colorBlock, gameOverPanel, nameInputPanel, adPanel;
    public AudioSource effect, error, timeStart, timeOver;

    public int score;

    /// <summary>
    /// Revives left. ShowADPanel opens the ad panel only while this is above zero, and each Reborn
    /// path subtracts one, so the default of 1 allows a single revive per round.
    /// </summary>
    public int rebornChance = 1;

    /// <summary>
    /// Seconds on the clock. In Classic it is refilled on every level and revive. In Timer it is
    /// set once in Start and so spans the whole round. Endless never uses it.
    /// </summary>
    public float levelTime = 5f;

    public float standardWidth = 1440f;
    public float standardHeight = 2560f;
    public float spacing = 10f;

    /// <summary>
    /// GetCloseColor moves every channel of the odd block at least colorMinOffset and at most
    /// colorMaxOffset away from the base colour, so these two bounds set how hard the block is to
    /// spot.
    /// </summary>
    public float colorMaxOffset = 0.075f;
    public float colorMinOffset = 0.04f;
    public Color correctColor = Color.green;

    public const string TABLENAME = "GameScore";

    public const string SCENEID = "YOUR_TGSDK_SCENE_ID";
    public const string APPID = "YOUR_TGSDK_APP_ID";

    /// <summary>
    /// Grid side length minus one. Level 1 draws a 2×2 grid, and each correct tap adds one.
    /// </summary>
    private int level = 1;
    /// <summary>
    /// RedrawPanel clears this for its 0.3 s wait, so RightClick cannot start a second redraw on
    /// the grid that is about to be removed.
    /// </summary>
    private bool isBlockActive = true;
    private bool isGameOver = false;

    private float timer;
    private float scaleRate;
    private float panelWidth;

    private BmobUnity bmobUnity;
    private GridLayoutGroup gridLayOutGroup;
    private RectTransform rt;

    private string gameMode = "Classic";
    // Use this for initialization
    void Start()
    {
        TGSDK.Initialize(APPID);
        TGSDK.PreloadAd();

        // GetString returns an empty string when no mode was saved, which replaces the "Classic"
        // default. Then no mode check matches, so the countdown still runs and a timeout goes
        // straight to GameOver.
        gameMode = PlayerPrefs.GetString("GameMode");

        rt = GridHolder.GetComponent<RectTransform>();

        if (PlayerPrefs.HasKey("Mute") && PlayerPrefs.GetInt("Mute") == 1)
        {
            effect.mute = true;
            timeStart.mute = true;
            timeOver.mute = true;
            error.mute = true;
        }

        // Endless leaves the timer and slider at their defaults, and Update skips the countdown
        // for that mode.
        if (gameMode != "Endless")
        {
            timer = levelTime;
            timerSlider.maxValue = levelTime;
        }

        bmobUnity = gameObject.GetComponent<BmobUnity>();

        scaleRate = standardHeight / Screen.height;

        gridLayOutGroup = GridHolder.GetComponent<GridLayoutGroup>();

        gameOverPanel.SetActive(false);
        nameInputPanel.SetActive(false);

        DrawPanel(level);
    }
	

	// Update is called once per frame
	void Update ()
    {
        scoreText.text = score.ToString();

        if (Input.GetKey(KeyCode.P))
        {
            PlayerPrefs.DeleteAll();
        }

        // Time.deltaTime is zero while Time.timeScale is 0, so the countdown halts whenever
        // ShowADPanel has frozen time.
        if (gameMode != "Endless" && !isGameOver)
        {
            timerSlider.value = timer;

            if (timer <= 0)
            {
                // Refilling before branching matters. With time frozen the timer would otherwise
                // stay at or below zero and replay timeOver and reopen the panel on every frame.
                timer = levelTime;
                timeOver.Play();

                if(gameMode == "Classic")
                {
                    ShowADPanel();
                }
                else
                {
                    GameOver();
                }
                
            }
            else
            {
                timer -= Time.deltaTime;
            }
        }
	}
    /// <summary>
    /// 画一个随机含有特定颜色的网格面板
    /// </summary>
    /// <param name="level">关卡，即网格边长，从1开始</param>
    private void DrawPanel(int level)
    {
        // Only the local copy is capped, so the level field keeps growing while the grid stops at
        // 10×10.
        level = Mathf.Min(level, 9);
        // Both sides come from the holder's width, so cells are square. For example, a 1000-wide
        // holder with spacing 10 gives 490-unit cells at level 1 (2 columns) and 90-unit cells at
        // level 9 (10 columns).
        gridLayOutGroup.cellSize = new Vector2(rt.sizeDelta.x / (level + 1) - spacing, rt.sizeDelta.x / (level + 1) - spacing);
        // The integer Random.Range excludes its upper bound, so the odd cell is one of the
        // (level+1)² cells: 0 to 3 at level 1.
        int randomIndex = Random.Range(0, (level + 1) * (level + 1));

        Color baseColor = GetRandomColor();

        for (int i = 0; i < (level + 1) * (level + 1); i++)
        {
            GameObject obj = GameObject.Instantiate(colorBlock, GridHolder.transform.position, Quaternion.identity);
            // Passing false keeps the prefab's local values, so the GridLayoutGroup sizes and
            // places the block rather than the world position used when instantiating.
            obj.transform.SetParent(GridHolder.transform, false);
            Image img = obj.GetComponent<Image>();
            Button button = obj.GetComponent<Button>();
            img.color = baseColor;
            if (i == randomIndex)
            {
                img.color = GetCloseColor(baseColor);
                // Only this block gets RightClick; every other block gets WrongClick.
                button.onClick.AddListener(RightClick);
            }
            else
            {
                button.onClick.AddListener(WrongClick);
            }
        }
    }

    /// <summary>
    /// 得到随机颜色
    /// </summary>
    /// <returns></returns>
    private Color GetRandomColor()
    {
        return new Color(Random.value, Random.value, Random.value);
    }

    /// <summary>
    /// 得到与目标颜色近似的颜色
    /// </summary>
    /// <param name="targetColor">目标颜色</param>
    /// <returns></returns>
    private Color GetCloseColor(Color targetColor)
    {
        // Example: a base channel of 0.5 draws from 0.425 to 0.575. 0.55 passes the check below,
        // while 0.52 fails because it is only 0.02 away. At 0, clamping leaves only 0.04 to 0.075
        // as passing values.
        Color closeColor = new Color(Mathf.Clamp01(Random.Range(targetColor.r - colorMaxOffset, targetColor.r + colorMaxOffset)),
            Mathf.Clamp01(Random.Range(targetColor.g - colorMaxOffset, targetColor.g + colorMaxOffset)),
            Mathf.Clamp01(Random.Range(targetColor.b - colorMaxOffset, targetColor.b + colorMaxOffset)));
        bool isLegal = Mathf.Abs(closeColor.r - targetColor.r) >= colorMinOffset &&
            Mathf.Abs(closeColor.g - targetColor.g) >= colorMinOffset &&
            Mathf.Abs(closeColor.b - targetColor.b) >= colorMinOffset;

        // A rejected draw is retried by recursion until all three channels pass, so one call may
        // take several draws.
        if (isLegal)
            return closeColor;
        else
            closeColor = GetCloseColor(targetColor);
        return closeColor;
    }

    /// <summary>
    /// 重画 GridHolder 的子物体中的所有子物体
    /// </summary>
    /// <param name="isRight">是否点中了正确方块；复活时为 false，不加分，也不进入下一关</param>
    /// <returns></returns>
    private IEnumerator RedrawPanel(bool isRight)
    {
        // 锁定方块点击
        isBlockActive = false;
        // 等待方块动画完成
        yield return new WaitForSeconds(.3f);
        // A revive passes false, keeping the score here and the level below, so the same-size grid
        // is redrawn with fresh colours.
        score += isRight ? 1 : 0;

        if(gameMode == "Classic")
        {
            // Timer mode is deliberately not refilled here, so its clock covers the whole round.
            timer = levelTime;
        }
        // 清除所有子物体
        for (int i = 0; i < GridHolder.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays fixed during this
            // loop and indexing reaches every old block. The blocks from DrawPanel sit beside them
            // until then.
            Destroy(GridHolder.transform.GetChild(i).gameObject);
        }
        level += isRight ? 1 : 0;
        DrawPanel(level);
        isBlockActive = true;
    }

    /// <summary>
    /// 点击正确方块的响应事件
    /// </summary>
    private void RightClick()
    {
        if (isBlockActive)
        {
            effect.Play();
            StartCoroutine(RedrawPanel(true));
        }
    }

    /// <summary>
    /// 点击错误方块的响应事件
    /// </summary>
    private void WrongClick()
    {
        error.Play();
        ShowADPanel();
    }

    private void ShowADPanel()
    {
        if(rebornChance > 0)
        {
            // A zero timeScale stops both the countdown and any WaitForSeconds in RedrawPanel,
            // while UI buttons on adPanel keep responding.
            Time.timeScale = 0;
            adPanel.SetActive(true);
        }
        else
        {
            GameOver();
        }
    }

    public void Reborn()
    {
        // When an ad is ready, the revive waits for AdCloseCallback, which is set after ShowAd and
        // repeats the same steps as the no-ad branch. Otherwise the player is revived at once.
        if (TGSDK.CouldShowAd(SCENEID))
        {
            TGSDK.ShowAd(SCENEID);
            TGSDK.AdCloseCallback = ret =>
            {
                if (gameMode == "Classic")
                {
                    timer = levelTime;
                }

                Time.timeScale = 1;

                adPanel.SetActive(false);

                StartCoroutine(RedrawPanel(false));

                // After this, the next wrong tap or Classic timeout finds no chance left and
                // ShowADPanel goes to GameOver.
                rebornChance--;
            };
        }
        else
        {
            if (gameMode == "Classic")
            {
                timer = levelTime;
            }

            Time.timeScale = 1;

            StartCoroutine(RedrawPanel(false));

            adPanel.SetActive(false);

            rebornChance--;
        }


    }

    public void GiveUp()
    {
        // Undoes the freeze from ShowADPanel before the round ends.
        Time.timeScale = 1;

        adPanel.SetActive(false);

        GameOver();
    }

    private void GameOver()
    {
        // Stops Update's countdown from firing again.
        isGameOver = true;
        gameOverPanel.SetActive(true);
        int highest = 0;

        // Each mode keeps its own PlayerPrefs key. GetInt gives 0 for a missing key, so the first
        // game stores its score as is. An unrecognised mode stores nothing and shows 0.
        switch (gameMode)
        {
            case "Classic":
                highest = PlayerPrefs.GetInt("HighestClassic");
                highest = Mathf.Max(highest, score);
                PlayerPrefs.SetInt("HighestClassic", highest);
                break;
            case "Timer":
                highest = PlayerPrefs.GetInt("HighestTimer");
                highest = Mathf.Max(highest, score);
                PlayerPrefs.SetInt("HighestTimer", highest);
                break;
            case "Endless":
                highest = PlayerPrefs.GetInt("HighestEndless");
                highest = Mathf.Max(highest, score);
                PlayerPrefs.SetInt("HighestEndless", highest);
                break;
        }

        finalScoreText.text = "本局得分：" + score;
        highestScoreText.text = "最高得分：" + highest;
    }

    public void CheckName()
    {
        // Upload needs a saved name, so a player without one must go through SetName first.
        if (!PlayerPrefs.HasKey("Name"))
        {
            nameInputPanel.SetActive(true);
        }
        else
        {
            Upload();
        }
    }

    public void SetName()
    {
        if(nameText.text == string.Empty)
        {
            errorText.text = "昵称不能为空";
            return;
        }

        BmobQuery bmobQuery = new BmobQuery();
        bmobQuery.WhereEqualTo("playerName", nameText.text);
        // The name counts as free only when no row already has this playerName. It is saved to
        // PlayerPrefs only after that check, so a failed query leaves the player unnamed.
        bmobUnity.Find<GameScore>(TABLENAME, bmobQuery, delegate (QueryCallbackData<GameScore> respQuery, BmobException exceptionQuery) {
            if(exceptionQuery != null)
            {
                nameInputPanel.SetActive(false);

                infoText.text = "无法连接至服务器";

                print(exceptionQuery.Message);

                return;
            }

            if(respQuery.results.Count == 0)
            {
                nameInputPanel.SetActive(false);

                PlayerPrefs.SetString("Name", nameText.text);

                Upload();
            }
            else
            {
                errorText.text = "该昵称已被注册";
            }
        });
    }

    public void Upload()
    {
        GameScore data = new GameScore();

        data.playerName = PlayerPrefs.GetString("Name");

        // Only the current mode's score field is filled; the other two stay unset in the uploaded
        // object.
        switch (gameMode)
        {
            case "Classic":
                data.scoreClassic = PlayerPrefs.GetInt("HighestClassic");
                break;
            case "Timer":
                data.scoreTimer = PlayerPrefs.GetInt("HighestTimer");
                break;
            case "Endless":
                data.scoreEndless = PlayerPrefs.GetInt("HighestEndless");
                break;
        }

        // 查询并得到 _id
        BmobQuery bmobQuery = new BmobQuery();
        bmobQuery.WhereEqualTo("playerName", data.playerName);
        // Looks the player up by name: no row means Create, and otherwise the first match's
        // objectId is updated.
        bmobUnity.Find<GameScore>(TABLENAME, bmobQuery, delegate (QueryCallbackData<GameScore> respQuery, BmobException exceptionQuery) {
            if (exceptionQuery != null)
            {
                infoText.text = "提交失败";
            }
            else
            {
                // 判断是否已经存在数据
                if (respQuery.results.Count == 0)
                {
                    // 如果是新用户，则创建新数据
                    bmobUnity.Create(TABLENAME, data, delegate (CreateCallbackData resp, BmobException exception)
                    {
                        if (exception != null)
                        {
                            infoText.text = "提交失败";
                        }
                        else
                        {
                            // Only success changes the text colour; failures keep whatever colour
                            // infoText already has.
                            infoText.color = correctColor;
                            infoText.text = "提交成功";
                        }
                    });
                }
                else
                {
                    string id = respQuery.results[0].objectId;
                    // 更新指定Id的数据
                    bmobUnity.Update(TABLENAME, id, data, delegate (UpdateCallbackData resp, BmobException exception)
                    {
                        if (exception != null)
                        {
                            infoText.text = "提交失败";
                        }
                        else
                        {
                            infoText.color = correctColor;
                            infoText.text = "提交成功";
                        }
                    });
                }
            }
        });


    }
}

/// <summary>
/// Bmob 得分数据表类
/// </summary>
public class GameScore : BmobTable
{
    /// <summary>
    /// These property names must match the column names used in queries: playerName here and in
    /// SetName, and the score columns in RankManager's sort calls.
    /// </summary>
    public string playerName { set; get; }

    public BmobInt scoreClassic { set; get; }

    public BmobInt scoreTimer { set; get; }

    public BmobInt scoreEndless { set; get; }

    public override void readFields(BmobInput input)
    {
        base.readFields(input);

        playerName = input.getString("playerName");

        scoreClassic = input.getInt("scoreClassic");

        scoreTimer = input.getInt("scoreTimer");

        scoreEndless = input.getInt("scoreEndless");
    }

    /// <summary>
    /// Writes the same four columns that readFields reads back, so a row round-trips through
    /// Create, Update and Find.
    /// </summary>
    public override void write(BmobOutput output, bool all)
    {
        base.write(output, all);

        output.Put("playerName", playerName);

        output.Put("scoreClassic", scoreClassic);

        output.Put("scoreTimer", scoreTimer);

        output.Put("scoreEndless", scoreEndless);
    }
}
