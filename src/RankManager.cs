/*
 * Builds a leaderboard from the Bmob GameScore table. Each GetRank method runs only while its mode
 * toggle is on. It shows the saved name and local high score in labelMe and clears the old rows,
 * then asynchronously fetches the top queryLimit rows ordered by that mode's score column. Each
 * result becomes an Item row, and labelMe's rank is the position of the first row whose name
 * equals the saved Name. Pressing R runs RandomAdd, which uses GetRandomString to create named
 * rows with random scores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using cn.bmob.io;
using cn.bmob.api;
using cn.bmob.http;
using cn.bmob.response;
using cn.bmob.exception;
using System.Security.Cryptography;

/// <summary>
/// 排行榜管理类
/// </summary>
public class RankManager : MonoBehaviour
{
    /// <summary>
    /// Caps the rows fetched, and also forms the "100+" rank label shown when the saved name is not
    /// among them.
    /// </summary>
    public int queryLimit = 100;    // 查询上限

    public float stdHeight = 2560f;

    public BmobUnity bmobUnity;
    public const string TABLENAME = "GameScore";
    public GameObject Item, GridHolder, labelMe;
    public Text infoText, titleText;
    public Toggle toggleClassic, toggleTimer, toggleEndless;

    /// <summary>
    /// Replaced by each successful query; a failed query leaves the previous results here.
    /// </summary>
    private List<GameScore> list = new List<GameScore>();

    // Use this for initialization
    void Start()
    {
        bmobUnity = GetComponent<BmobUnity>();
        GetRankClassic();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            StartCoroutine(RandomAdd());
        }
    }

    public void GetRankClassic()
    {
        // Returns at once while its toggle is off, so a call for an inactive mode neither clears
        // nor queries.
        if (!toggleClassic.isOn)
        {
            return;
        }


        // Without a saved Name, labelMe's text fields are left as they were.
        if (PlayerPrefs.HasKey("Name"))
        {
            labelMe.transform.Find("NameText").GetComponent<Text>().text = PlayerPrefs.GetString("Name");
            if (PlayerPrefs.HasKey("HighestClassic"))
            {
                // The score shown for the local player comes from PlayerPrefs on this device, not
                // from the server row.
                labelMe.transform.Find("ScoreText").GetComponent<Text>().text = PlayerPrefs.GetInt("HighestClassic").ToString();
            }
            else
            {
                labelMe.transform.Find("ScoreText").GetComponent<Text>().text = "0";
            }
        }


        // 清除原始排行数据
        ClearChildren();


        // 创建查询类
        BmobQuery bmobQuery = new BmobQuery();
        // 设置查询结果个数限制
        bmobQuery.Limit(queryLimit);
        // 设置按照分数从高往低排序
        bmobQuery.OrderByDescending("scoreClassic");

        // The results arrive sorted by scoreClassic from high to low, so index i is rank i+1 and
        // ties keep the server's order.
        bmobUnity.Find<GameScore>(TABLENAME, bmobQuery, delegate (QueryCallbackData<GameScore> resp, BmobException exception) {
            if (exception != null)
            {
                infoText.text = "无法连接至服务器";

                print("查询失败, 失败原因为： " + exception.Message);
            }
            else
            {
                this.list = resp.results;

                bool isMeFound = false;

                // 生成排行榜
                for (int i = 0; i < list.Count; i++)
                {
                    if (PlayerPrefs.HasKey("Name"))
                    {
                        // Only the first matching row sets labelMe's rank; later rows with the
                        // same name are ranked in the list but ignored here.
                        if (!isMeFound)
                        {
                            if (list[i].playerName.CompareTo(PlayerPrefs.GetString("Name")) == 0)
                            {
                                labelMe.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                                isMeFound = true;
                            }
                        }
                    }


                    GameObject item = GameObject.Instantiate(Item);
                    item.transform.SetParent(GridHolder.transform, false);

                    item.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                    item.transform.Find("NameText").GetComponent<Text>().text = list[i].playerName;
                    // A row without scoreClassic reads back as null and is shown as 0.
                    if (list[i].scoreClassic == null)
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = "0";
                    }
                    else
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = list[i].scoreClassic.ToString();
                    }
                }

                if (!isMeFound)
                {
                    // Example: with queryLimit 100 and no matching name in the 100 rows, the label
                    // reads "100+".
                    labelMe.transform.Find("RankText").GetComponent<Text>().text = queryLimit + "+";
                }
            }
        });
    }

    /// <summary>
    /// Same flow as GetRankClassic, but it uses HighestTimer and sorts by and displays scoreTimer.
    /// </summary>
    public void GetRankTimer()
    {
        if (!toggleTimer.isOn)
        {
            return;
        }

        if (PlayerPrefs.HasKey("Name"))
        {

            labelMe.transform.Find("NameText").GetComponent<Text>().text = PlayerPrefs.GetString("Name");
            if (PlayerPrefs.HasKey("HighestTimer"))
            {
                labelMe.transform.Find("ScoreText").GetComponent<Text>().text = PlayerPrefs.GetInt("HighestTimer").ToString();
            }
            else
            {
                labelMe.transform.Find("ScoreText").GetComponent<Text>().text = "0";
            }
        }

        // 清除原始排行数据
        ClearChildren();


        // 创建查询类
        BmobQuery bmobQuery = new BmobQuery();
        // 设置查询结果个数限制
        bmobQuery.Limit(queryLimit);
        // 设置按照分数从高往低排序
        bmobQuery.OrderByDescending("scoreTimer");

        // Rank order here follows scoreTimer, so the same player can hold a different position
        // than on the Classic board.
        bmobUnity.Find<GameScore>(TABLENAME, bmobQuery, delegate (QueryCallbackData<GameScore> resp, BmobException exception) {
            if (exception != null)
            {
                infoText.text = "无法连接至服务器";

                print("查询失败, 失败原因为： " + exception.Message);
            }
            else
            {
                this.list = resp.results;
                bool isMeFound = false;
                // 生成排行榜
                for (int i = 0; i < list.Count; i++)
                {
                    if (PlayerPrefs.HasKey("Name"))
                    {
                        if (!isMeFound)
                        {
                            if (list[i].playerName.CompareTo(PlayerPrefs.GetString("Name")) == 0)
                            {
                                labelMe.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                                isMeFound = true;
                            }
                        }
                    }

                    GameObject item = GameObject.Instantiate(Item);
                    item.transform.SetParent(GridHolder.transform, false);

                    item.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                    item.transform.Find("NameText").GetComponent<Text>().text = list[i].playerName;
                    // A null scoreTimer means the row never stored a Timer score and is shown as
                    // 0.
                    if (list[i].scoreTimer == null)
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = "0";
                    }
                    else
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = list[i].scoreTimer.ToString();
                    }
                }

                // The local player's name falling outside the top queryLimit rows is treated the
                // same as having no row at all.
                if (!isMeFound)
                {
                    labelMe.transform.Find("RankText").GetComponent<Text>().text = queryLimit + "+";
                }
            }
        });
    }

    /// <summary>
    /// Same flow as GetRankClassic, but it uses HighestEndless and sorts by and displays
    /// scoreEndless.
    /// </summary>
    public void GetRankEndless()
    {
        if (!toggleEndless.isOn)
        {
            return;
        }

        if (PlayerPrefs.HasKey("Name"))
        {
            labelMe.transform.Find("NameText").GetComponent<Text>().text = PlayerPrefs.GetString("Name");
            if (PlayerPrefs.HasKey("HighestEndless"))
            {
                labelMe.transform.Find("ScoreText").GetComponent<Text>().text = PlayerPrefs.GetInt("HighestEndless").ToString();
            }
            else
            {
                labelMe.transform.Find("ScoreText").GetComponent<Text>().text = "0";
            }
        }

        // 清除原始排行数据
        ClearChildren();


        // 创建查询类
        BmobQuery bmobQuery = new BmobQuery();
        // 设置查询结果个数限制
        bmobQuery.Limit(queryLimit);
        // 设置按照分数从高往低排序
        bmobQuery.OrderByDescending("scoreEndless");

        // Rows are ordered by scoreEndless on the server; only the first queryLimit are returned.
        bmobUnity.Find<GameScore>(TABLENAME, bmobQuery, delegate (QueryCallbackData<GameScore> resp, BmobException exception) {
            if (exception != null)
            {
                infoText.text = "无法连接至服务器";

                print("查询失败, 失败原因为： " + exception.Message);
            }
            else
            {
                this.list = resp.results;
                bool isMeFound = false;
                // 生成排行榜
                for (int i = 0; i < list.Count; i++)
                {
                    if (PlayerPrefs.HasKey("Name"))
                    {
                        if (!isMeFound)
                        {
                            if (list[i].playerName.CompareTo(PlayerPrefs.GetString("Name")) == 0)
                            {
                                labelMe.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                                isMeFound = true;
                            }
                        }
                    }

                    GameObject item = GameObject.Instantiate(Item);
                    item.transform.SetParent(GridHolder.transform, false);

                    item.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                    item.transform.Find("NameText").GetComponent<Text>().text = list[i].playerName;
                    // Null shows as 0, as on the other boards.
                    if (list[i].scoreEndless == null)
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = "0";
                    }
                    else
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = list[i].scoreEndless.ToString();
                    }
                }

                if (!isMeFound)
                {
                    labelMe.transform.Find("RankText").GetComponent<Text>().text = queryLimit + "+";
                }
            }
        });
    }


    private void ClearChildren()
    {
        // The children are copied into a list first, so the destroy loop works on a fixed snapshot
        // of the holder's children.
        List<Transform> tmpList = new List<Transform>();
        foreach (Transform t in GridHolder.transform)
        {
            tmpList.Add(t);
        }

        // 从1开始，因为父物体中第一个物体是 Header
        for (int i = 1; i < tmpList.Count; i++)
        {
            Destroy(tmpList[i].gameObject);
        }
    }

    private IEnumerator RandomAdd()
    {
        // Creates 30 rows, one per second. Each Create is asynchronous, so the wait spaces the
        // requests but not their completion.
        for (int i = 0; i < 30; i++)
        {
            GameScore data = new GameScore();
            data.playerName = GetRandomString(4, true, true, true, true, "Bot");
            // The integer Range excludes its upper bound: Endless and Classic scores fall in 0–99,
            // Timer scores in 0–59.
            data.scoreEndless = UnityEngine.Random.Range(0, 100);
            data.scoreTimer = UnityEngine.Random.Range(0, 60);
            data.scoreClassic = UnityEngine.Random.Range(0, 100);

            bmobUnity.Create(TABLENAME, data, delegate (CreateCallbackData resp, BmobException exception)
            {
                if (exception != null)
                {
                    print(exception.Message);
                }
                else
                {
                    print("添加数据成功");
                }
            });
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// 获取指定长度的随机字符串
    /// </summary>
    /// <param name="length">需要字符串的长度</param>
    /// <param name="useNum">是否包含数字</param>
    /// <param name="useLow">是否包含小写字母</param>
    /// <param name="useUpp">是否包含大写字母</param>
    /// <param name="useSpe">是否包含特殊字符</param>
    /// <param name="custom">要包含自定义字符，直接输入要包含的字符列表</param>
    /// <returns>指定长度的随机字符串</returns>
    public static string GetRandomString(int length, bool useNum, bool useLow, bool useUpp, bool useSpe, string custom)
    {
        // Four cryptographic random bytes become the 32-bit seed, giving each call its own seed.
        byte[] b = new byte[4];

        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(b);
        }
        System.Random r = new System.Random(BitConverter.ToInt32(b, 0));
        // With custom "Bot" and all four flags set, the pool is 3+10+26+26+32 = 97 characters. B,
        // o and t appear twice, so they are drawn twice as often as other characters.
        string s = null, str = custom;
        if (useNum == true) { str += "0123456789"; }
        if (useLow == true) { str += "abcdefghijklmnopqrstuvwxyz"; }
        if (useUpp == true) { str += "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; }
        if (useSpe == true) { str += "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~"; }
        for (int i = 0; i < length; i++)
        {
            // Each character is drawn independently with repetition. A length of 0 returns null
            // because s starts null. An empty pool makes r.Next return 0 and Substring throw.
            s += str.Substring(r.Next(0, str.Length), 1);
        }
        return s;
    }
}
