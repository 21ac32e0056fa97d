/*
 * Plays the game by feeding console commands (wait, click, key, type, block) to Program.Run, then
 * checks the printed screen text, live Unity objects, PlayerPrefs and rows in the Bmob score
 * table. Each test instance sends Console output into its own StringWriter, turns BmobUnity back
 * online and boots the program in the constructor. Helpers read the grid colours to find the block
 * whose colour occurs once, so right and wrong clicks do not depend on layout. Parallel runs are
 * disabled at assembly level because Console output, PlayerPrefs, Time.timeScale and
 * BmobUnity.offline are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using cn.bmob.api;
using cn.bmob.io;
using Together;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 每个任务一个测试，经由控制台启动程序的命令来玩；然后是任务所依赖的规则
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects everything the program prints; Play empties it before each batch of commands.
    /// </summary>
    readonly StringWriter screen = new StringWriter();
    /// <summary>
    /// The first 8 of the 32 hex digits of a fresh GUID, so each instance writes server rows under
    /// its own name.
    /// </summary>
    readonly string player = Guid.NewGuid().ToString("N").Substring(0, 8);

    public GameTests()
    {
        // Output is redirected before Boot so the boot output also lands in screen; offline is
        // reset because ServerUnreachable sets it to true.
        Console.SetOut(screen);
        BmobUnity.offline = false;
        Program.Boot();
    }

    /// <summary>
    /// Runs each line in order and returns only the text printed during those lines, e.g.
    /// Play("wait 1.9") returns the splash header.
    /// </summary>
    string Play(params string[] lines)
    {
        screen.GetStringBuilder().Clear();
        foreach (string line in lines)
        {
            Program.Run(line);
        }
        return screen.ToString();
    }

    static bool Live(string name) => Engine.Live().Any(g => g.name == name);
    /// <summary>
    /// Image colours of the GridHolder children, in child order, so an index here matches the index
    /// used by a "block" command.
    /// </summary>
    static Color[] Blocks() => Program.Find<Transform>("GridHolder").Cast<Transform>().Select(b => b.GetComponent<Image>().color).ToArray();
    static int Odd()
    {
        Color[] blocks = Blocks();
        // Returns the first index whose colour occurs exactly once, e.g. colours [A, A, B, A] give
        // 2; FindIndex returns -1 when no colour is unique.
        return Array.FindIndex(blocks, c => blocks.Count(b => b.Equals(c)) == 1);
    }

    static string Right() => "block " + Odd();
    /// <summary>
    /// Picks any index except the odd one: 1 when the odd block is at 0, otherwise 0.
    /// </summary>
    static string Wrong() => "block " + (Odd() == 0 ? 1 : 0);
    /// <summary>
    /// Each live Item or Me row becomes the texts of its child Text components; Leaderboard reads
    /// them as rank, name, score.
    /// </summary>
    static string[][] Board() => Engine.Live().Where(g => g.name == "Item" || g.name == "Me").Select(r => r.transform.Cast<Transform>().Select(c => c.GetComponent<Text>().text).ToArray()).ToArray();

    static List<GameScore> Rows(string name)
    {
        BmobQuery query = new BmobQuery();
        if (name != null)
        {
            query.WhereEqualTo("playerName", name);
        }
        List<GameScore> rows = null;
        // rows stays null unless the callback runs before Find returns.
        new BmobUnity().Find<GameScore>(GameManagerMainAD.TABLENAME, query, (found, e) => rows = found.results);
        return rows;
    }

    /// <summary>
    /// 开一局，得 points 分后点错并放弃
    /// </summary>
    void Score(string mode, int points)
    {
        // For each point, a correct click is followed by 0.4 s so the next grid is built; the
        // final miss opens the ad panel and GiveUp ends the round, e.g. Score("Endless", 2) ends
        // with score 2.
        Play("click " + mode);
        for (int i = 0; i < points; i++)
        {
            Play(Right(), "wait 0.4");
        }
        Play(Wrong(), "click GiveUp");
    }

    [Fact]
    public void Splash()
    {
        // The splash lasts about two seconds: after 1.9 s it is still showing, 0.1 s later the
        // start screen appears.
        Assert.Contains("== 00-splash ==", Play("wait 1.9"));
        Assert.Contains("== 01-start ==", Play("wait 0.1"));
    }

    [Fact]
    public void Mute()
    {
        Play("wait 2", "click Mute");
        Assert.Equal(1, PlayerPrefs.GetInt("Mute"));
        Assert.True(BGMManager.instance.bgm.mute);
        Assert.Contains("[x] Mute", Play("click Rank", "click Back"));
        Play("click Mute");
        Assert.Equal(0, PlayerPrefs.GetInt("Mute"));
        Assert.False(BGMManager.instance.bgm.mute);
        Play("click Mute", "click Classic");
        // With mute turned back on, neither a hit nor a miss prints a sound line.
        Assert.DoesNotContain("♪", Play(Right(), Wrong()));
    }

    [Fact]
    public void ChooseAScreen()
    {
        // Each entry is button, expected screen header and expected GameMode pref; Rank and
        // AboutUs leave GameMode empty. Boot restarts from the splash on every pass.
        foreach (string[] choice in new[] { new[] { "Classic", "02-classic", "Classic" }, new[] { "Timer", "03-timer", "Timer" }, new[] { "Endless", "04-endless", "Endless" }, new[] { "Rank", "05-rank", "" }, new[] { "AboutUs", "06-aboutUs", "" } })
        {
            Program.Boot();
            Assert.Contains("== " + choice[1] + " ==", Play("wait 2", "click " + choice[0]));
            Assert.Equal(choice[2], PlayerPrefs.GetString("GameMode"));
        }
    }

    [Fact]
    public void GoBackAndPlayAgain()
    {
        Play("wait 2");
        Score("Endless", 1);
        Assert.Contains("== 04-endless ==", Play("click Again"));
        Assert.Equal("0", Program.Find<Text>("ScoreText").text);
        Assert.False(Live("GameOverPanel"));
        Play(Wrong(), "click GiveUp");
        Assert.Contains("== 01-start ==", Play("click Menu"));
        Assert.Contains("== 01-start ==", Play("click AboutUs", "click Back"));
    }

    [Fact]
    public void ClearSavedData()
    {
        foreach (string where in new[] { "wait 2", "click Classic" })
        {
            Play(where);
            PlayerPrefs.SetString("Name", player);
            PlayerPrefs.SetInt("HighestClassic", 3);
            PlayerPrefs.SetInt("Mute", 1);
            Play("key P");
            // Key P must wipe all four keys both on the start screen and during a game.
            Assert.DoesNotContain(new[] { "Name", "HighestClassic", "Mute", "GameMode" }, PlayerPrefs.HasKey);
        }
    }

    [Fact]
    public void FindTheBlock()
    {
        Play("wait 2", "click Classic", "wait 2");
        // The first grid is 2 by 2 and stays so until 0.4 s after a hit; then the score is 1, the
        // grid is 3 by 3 and the timer slider is refilled above 4.5.
        Assert.Contains("♪ Effect", Play(Right()));
        Assert.Equal(4, Blocks().Length);
        Play("wait 0.4");
        Assert.Equal("1", Program.Find<Text>("ScoreText").text);
        Assert.Equal(9, Blocks().Length);
        Assert.True(Program.Find<Slider>("Timer").value > 4.5f);
    }

    [Fact]
    public void MissOpensTheAdPanel()
    {
        Play("wait 2", "click Classic");
        Assert.Contains("♪ Error", Play(Wrong()));
        Assert.Equal(0, Time.timeScale);
        Assert.True(Live("AdPanel"));
        Assert.False(Live("GameOverPanel"));
    }

    [Fact]
    public void RebornOnceThenGameOver()
    {
        // The wait of 4.8 s uses up most of the timer before the miss, so a refilled timer after
        // Reborn can be told apart.
        Play("wait 2", "click Classic", "wait 4.8");
        Play(Wrong(), "click Reborn");
        // The ad can be used once: after Reborn it is no longer offered, so the second miss goes
        // straight to game over.
        Assert.False(TGSDK.CouldShowAd(GameManagerMainAD.SCENEID));
        Assert.False(Live("AdPanel"));
        Assert.Equal(1, Time.timeScale);
        Play("wait 0.4");
        Assert.False(Live("GameOverPanel"));
        Assert.Equal(4, Blocks().Length);
        Play(Wrong());
        Assert.False(Live("AdPanel"));
        Assert.True(Live("GameOverPanel"));
        Play("click Again");
        Play(Wrong(), "click GiveUp");
        Assert.True(Live("GameOverPanel"));
    }

    [Fact]
    public void GameOverKeepsTheBestScoreOfEachMode()
    {
        Play("wait 2");
        Score("Endless", 2);
        // The game-over text shows this round's score and the best for the mode; a later round of
        // 0 keeps the best of 2.
        Assert.Contains("本局得分：2\n最高得分：2", Play("wait 0.1"));
        Play("click Again");
        Play(Wrong(), "click GiveUp");
        Assert.Contains("本局得分：0\n最高得分：2", Play("wait 0.1"));
        // Timer mode with no clicks runs out within 5.2 s and shows its own best of 0.
        Assert.Contains("最高得分：0", Play("click Menu", "click Timer", "wait 5.2"));
        Assert.Equal(2, PlayerPrefs.GetInt("HighestEndless"));
        Assert.Equal(0, PlayerPrefs.GetInt("HighestTimer"));
    }

    [Fact]
    public void SubmitTheScore()
    {
        Play("wait 2");
        Score("Classic", 1);
        Play("click Upload");
        Assert.True(Live("NameInputPanel"));
        Assert.Contains("昵称不能为空", Play("click OK"));
        // The first upload prompts for a name and creates one row with only the Classic score.
        Assert.Contains("提交成功", Play("type NameText " + player, "click OK"));
        Assert.Equal(Color.green, Program.Find<Text>("InfoText").color);
        GameScore row = Assert.Single(Rows(player));
        Assert.Equal("1", row.scoreClassic.ToString());
        Assert.Null(row.scoreEndless);
        Play("click Menu");
        Score("Endless", 2);
        Assert.Contains("提交成功", Play("click Upload"));
        // With the name saved, a second upload updates the same row: objectId unchanged, Classic
        // kept, Endless added.
        GameScore updated = Assert.Single(Rows(player));
        Assert.Equal(row.objectId, updated.objectId);
        Assert.Equal("1", updated.scoreClassic.ToString());
        Assert.Equal("2", updated.scoreEndless.ToString());
        Program.Boot();
        Play("wait 2");
        Score("Timer", 0);
        // Entering a name that already has a row is refused and no Name pref is stored.
        Assert.Contains("该昵称已被注册", Play("click Upload", "type NameText " + player, "click OK"));
        Assert.False(PlayerPrefs.HasKey("Name"));
    }

    [Fact]
    public void ServerUnreachable()
    {
        Play("wait 2");
        Score("Classic", 0);
        BmobUnity.offline = true;
        // Offline, a new name reports the connection error, a saved name reports a failed submit,
        // and Rank reports the connection error too.
        Assert.Contains("无法连接至服务器", Play("click Upload", "type NameText " + player, "click OK"));
        PlayerPrefs.SetString("Name", player);
        Assert.Contains("提交失败", Play("click Upload"));
        Assert.Contains("无法连接至服务器", Play("click Menu", "click Rank"));
    }

    [Fact]
    public void Leaderboard()
    {
        GameScore best = new GameScore { playerName = player, scoreClassic = 1000 };
        GameScore other = new GameScore { playerName = player + "b", scoreTimer = 1001 };
        new BmobUnity().Create(GameManagerMainAD.TABLENAME, best, (r, e) => { });
        new BmobUnity().Create(GameManagerMainAD.TABLENAME, other, (r, e) => { });
        PlayerPrefs.SetString("Name", player);
        PlayerPrefs.SetInt("HighestClassic", 7);
        // The local best of 7 only appears in the last row, which carries the player's rank 1 from
        // the seeded Classic row of 1000.
        Play("wait 2", "click Rank");
        string[][] board = Board();
        Assert.Equal(new[] { "1", player, "1000" }, board[0]);
        Assert.Equal(new[] { "1", player, "7" }, board.Last());
        Assert.Equal(new[] { "0" }, board.Where(r => r[1] == other.playerName).Select(r => r[2]));
        // SkipLast drops the player's own row, so the check covers only the ranked list, which
        // must be in descending order.
        Assert.Equal(board.SkipLast(1).Select(r => int.Parse(r[2])).OrderByDescending(s => s), board.SkipLast(1).Select(r => int.Parse(r[2])));
        Play("click Timer");
        Assert.Equal(new[] { "1", other.playerName, "1001" }, Board()[0]);
        Assert.Equal((Board().ToList().FindIndex(r => r[1] == player) + 1).ToString(), Board().Last()[0]);
        PlayerPrefs.SetString("Name", player + "c");
        Play("click Endless");
        // A name with no row in the table shows the rank as "100+".
        Assert.Equal("100+", Board().Last()[0]);
    }

    [Fact]
    public void FillTheLeaderboardWithBots()
    {
        int before = Rows(null).Count;
        // Key R on the rank screen adds 10 rows within 9.9 s and 30 after a further 30 s;
        // Skip(before) assumes new rows come last in query order.
        Play("wait 2", "click Rank", "key R", "wait 9.9");
        Assert.Equal(before + 10, Rows(null).Count);
        Play("wait 30");
        List<GameScore> bots = Rows(null).Skip(before).ToList();
        Assert.Equal(30, bots.Count);
        Assert.All(bots, bot => Assert.Equal(4, bot.playerName.Length));
    }

    [Fact]
    public void OneOddBlockInAGridThatGrowsToTenByTen()
    {
        Play("wait 2", "click Endless");
        // Sides 2 to 11 cover ten hits; the grid is capped at 10 by 10, so the last pass still has
        // 100 blocks.
        for (int side = 2; side <= 11; side++)
        {
            Color[] blocks = Blocks();
            Color odd = blocks[Odd()], other = blocks[Odd() == 0 ? 1 : 0];
            Assert.Equal(blocks.Length - 1, blocks.Count(b => b.Equals(other)));
            // Each colour channel of the odd block differs from the others by 0.04 to 0.075, with
            // a tolerance of 1e-5 for float error.
            Assert.All(new[] { odd.r - other.r, odd.g - other.g, odd.b - other.b }, d => Assert.InRange(Math.Abs(d), 0.04f - 1e-5f, 0.075f + 1e-5f));
            Assert.Equal(Math.Min(side, 10) * Math.Min(side, 10), blocks.Length);
            Play(Right(), "wait 0.4");
        }
    }

    [Fact]
    public void Timers()
    {
        Play("wait 2", "click Classic", "wait 4");
        // A hit after 4 s refills the Classic timer, so 4.5 s more does not end it but one more
        // second does.
        Play(Right(), "wait 4.5");
        Assert.False(Live("AdPanel"));
        Assert.Contains("♪ TimeOver", Play("wait 1"));
        Assert.True(Live("AdPanel"));
        Program.Boot();
        Play("wait 2", "click Timer", "wait 2");
        Play(Wrong(), "wait 10");
        // The timer is paused while the ad panel is open, so after 10 s the slider is still above
        // 2.9.
        Assert.True(Program.Find<Slider>("Timer").value > 2.9f);
        Play("click Reborn", "wait 2.5");
        Assert.False(Live("GameOverPanel"));
        Assert.Contains("♪ TimeOver", Play("wait 0.6"));
        Assert.True(Live("GameOverPanel"));
        Assert.False(Live("AdPanel"));
        Program.Boot();
        // Endless mode has no time limit, so 60 s idle opens neither panel.
        Play("wait 2", "click Endless", "wait 60");
        Assert.False(Live("AdPanel") || Live("GameOverPanel"));
    }
}
