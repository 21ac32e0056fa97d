// 控制台启动程序的场景：按场景文件的样子搭建物体、组件，以及编辑器里连好的公开字段、按钮与开关。
using System;
using cn.bmob.api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 七个场景，按 build index 交给引擎替身
/// </summary>
public static class Scenes
{
    /// <summary>
    /// A scene's position in the list is the build index that LoadScene uses. Clear keeps a second
    /// Boot from appending duplicates, and the three game scenes share Game with their own index.
    /// </summary>
    public static void Register()
    {
        SceneManager.scenes.Clear();
        SceneManager.scenes.Add(("00-splash", Splash));
        SceneManager.scenes.Add(("01-start", Menu));
        SceneManager.scenes.Add(("02-classic", () => Game(2)));
        SceneManager.scenes.Add(("03-timer", () => Game(3)));
        SceneManager.scenes.Add(("04-endless", () => Game(4)));
        SceneManager.scenes.Add(("05-rank", Rank));
        SceneManager.scenes.Add(("06-aboutUs", AboutUs));
    }

    /// <summary>
    /// Every new object starts in Engine.roots. SetParent moves it into the parent's children, or
    /// with null re-adds it at the end of the roots, so objects print in creation order.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent?.transform);
        obj.SetActive(active);
        return obj;
    }

    static Text Label(string name, string text, GameObject parent = null)
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static void Button(string name, Action onClick, GameObject parent = null)
    {
        Make(name, parent).AddComponent<Button>().onClick.AddListener(onClick);
    }

    static void Splash()
    {
        Make("Splash").AddComponent<SplashController>();
        GameObject music = Make("Music");
        BGMManager manager = music.AddComponent<BGMManager>();
        // BGMManager's Awake runs in the next frame and keeps Music through later scene loads.
        // Play prints its line right away unless the source is muted.
        manager.bgm = music.AddComponent<AudioSource>();
        manager.bgm.Play();
    }

    static void Menu()
    {
        StartGameManager manager = Make("StartGameManager").AddComponent<StartGameManager>();
        manager.toggleMute = Make("Mute").AddComponent<Toggle>();
        // The bool passed by the toggle is dropped, and Mute is called with no argument.
        manager.toggleMute.onValueChanged.AddListener(on => manager.Mute());
        Button("Classic", manager.ToClassic);
        Button("Timer", manager.ToTimer);
        Button("Endless", manager.ToEndless);
        Button("Rank", manager.ToRank);
        Button("AboutUs", manager.ToAboutUs);
    }

    static void Game(int index)
    {
        GameObject holder = Make("GameManager");
        GameManagerMainAD game = holder.AddComponent<GameManagerMainAD>();
        // Each scene that uses the table store gets its own BmobUnity, but all of them share one
        // static in-memory set of tables.
        holder.AddComponent<BmobUnity>();
        ScenesManager scenes = holder.AddComponent<ScenesManager>();
        game.scoreText = Label("ScoreText", "0");
        // For 04-endless (index 4) the Timer object is inactive, so the slider is neither printed
        // nor found by name, though the field still holds it.
        game.timerSlider = Make("Timer", null, index != 4).AddComponent<Slider>();
        game.GridHolder = Make("GridHolder");
        // GetComponent<RectTransform> works because every object the stub creates gets a
        // RectTransform as its transform.
        game.GridHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(1300, 1300);
        game.GridHolder.AddComponent<GridLayoutGroup>();
        // The Block template sits under an inactive Prefabs root, so it is never printed or found.
        // Block itself is active, so copies cloned from it keep that flag.
        game.colorBlock = Make("Block", Make("Prefabs", null, false));
        game.colorBlock.AddComponent<Image>();
        // The block command and the grid printout read a Button and an Image from each GridHolder
        // child, so a block needs both.
        game.colorBlock.AddComponent<Button>();
        game.infoText = Label("InfoText", "");
        game.effect = Make("Effect").AddComponent<AudioSource>();
        game.error = Make("Error").AddComponent<AudioSource>();
        game.timeStart = Make("TimeStart").AddComponent<AudioSource>();
        game.timeOver = Make("TimeOver").AddComponent<AudioSource>();
        game.gameOverPanel = Make("GameOverPanel");
        game.finalScoreText = Label("FinalScoreText", "", game.gameOverPanel);
        game.highestScoreText = Label("HighestScoreText", "", game.gameOverPanel);
        Button("Upload", game.CheckName, game.gameOverPanel);
        Button("Again", () => scenes.toScene(index), game.gameOverPanel);
        Button("Menu", () => scenes.toScene(1), game.gameOverPanel);
        game.nameInputPanel = Make("NameInputPanel");
        Label("NameTitle", "请输入昵称", game.nameInputPanel);
        game.nameText = Label("NameText", "", game.nameInputPanel);
        game.errorText = Label("ErrorText", "", game.nameInputPanel);
        Button("OK", game.SetName, game.nameInputPanel);
        // Of the panels, only AdPanel starts hidden.
        game.adPanel = Make("AdPanel", null, false);
        Label("AdText", "看广告复活？", game.adPanel);
        Button("Reborn", game.Reborn, game.adPanel);
        Button("GiveUp", game.GiveUp, game.adPanel);
    }

    static void Rank()
    {
        GameObject holder = Make("RankManager");
        RankManager rank = holder.AddComponent<RankManager>();
        holder.AddComponent<BmobUnity>();
        ScenesManager scenes = holder.AddComponent<ScenesManager>();
        rank.titleText = Label("TitleText", "排行榜");
        ToggleGroup tabs = Make("Tabs").AddComponent<ToggleGroup>();
        rank.toggleClassic = Tab("Classic", tabs, true, rank.GetRankClassic);
        rank.toggleTimer = Tab("Timer", tabs, false, rank.GetRankTimer);
        rank.toggleEndless = Tab("Endless", tabs, false, rank.GetRankEndless);
        rank.GridHolder = Make("GridHolder");
        // The header lives inside GridHolder, the Item template under an inactive Prefabs root,
        // and Me as its own root. Each is a row of three labels, printed as one line.
        Row("Header", rank.GridHolder, "排名", "昵称", "得分");
        rank.Item = Row("Item", Make("Prefabs", null, false), "", "", "");
        rank.labelMe = Row("Me", null, "-", "-", "0");
        rank.infoText = Label("InfoText", "");
        Button("Back", () => scenes.toScene(1));
    }

    static Toggle Tab(string name, ToggleGroup group, bool on, Action onChanged)
    {
        Toggle tab = Make(name, group.gameObject).AddComponent<Toggle>();
        // isOn is set before the tab joins the group and before the listener exists, so setup
        // fires no callback and turns no other tab off.
        tab.isOn = on;
        tab.group = group;
        // This fires on every change, off as well as on. Clicking Timer while Classic is on first
        // turns Classic off, which calls GetRankClassic, and then calls GetRankTimer.
        tab.onValueChanged.AddListener(value => onChanged());
        return tab;
    }

    static GameObject Row(string name, GameObject parent, string rank, string player, string score)
    {
        GameObject row = Make(name, parent);
        Label("RankText", rank, row);
        Label("NameText", player, row);
        Label("ScoreText", score, row);
        return row;
    }

    static void AboutUs()
    {
        ScenesManager scenes = Make("ScenesManager").AddComponent<ScenesManager>();
        Label("AboutText", "找出颜色不同的那一块。");
        Button("Back", () => scenes.toScene(1));
    }
}
