/*
 * Each stage is played end to end by a Player that takes play-file lines and writes its trace to a
 * StringWriter. The helpers split the actions on ';' and the trace on newlines. The assertions
 * then read the trailing lines: a "CLEAR n" or "END x" line followed by a "saved:" line that
 * reports the cleared stage and the reached ends. PlayerPrefs is global state shared by every
 * play, so it is wiped before each test and tests run one at a time. Some tests also look into
 * player.scene to check what the stage screen or stage objects hold after the play.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the stages as the program does: the scene loaded by example/, the stage started through
/// StageScreenMgr, the player's actions as play-file lines (separated here by ';').
/// </summary>
public class StageTests
{
    /// <summary>
    /// Ten drops on OnDropMaou in ascending order, LastKen#1 to LastKen#10; the stage 12 tests
    /// append one choice after them.
    /// </summary>
    const string Swords = "drop LastKen#1 OnDropMaou;drop LastKen#2 OnDropMaou;drop LastKen#3 OnDropMaou;drop LastKen#4 OnDropMaou;drop LastKen#5 OnDropMaou;"
        + "drop LastKen#6 OnDropMaou;drop LastKen#7 OnDropMaou;drop LastKen#8 OnDropMaou;drop LastKen#9 OnDropMaou;drop LastKen#10 OnDropMaou";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with empty prefs. Without
    /// this, a cleared stage or end saved by an earlier test would change the "saved:" lines and
    /// the choices stage 12 offers.
    /// </summary>
    public StageTests()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Overload for tests that only need the trace and not the Player.
    /// </summary>
    static string[] Play(int stageNumber, string actions)
    {
        return Play(stageNumber, actions, out _);
    }

    /// <summary>
    /// The Player is handed back so a test can keep playing on it or inspect its scene.
    /// </summary>
    static string[] Play(int stageNumber, string actions, out Player player)
    {
        var output = new StringWriter();
        player = new Player(stageNumber, output);
        // The whole trace is the failure message, so a play that does not finish shows how far it
        // got.
        Assert.True(player.Play(actions.Split(';')), output.ToString());
        // RemoveEmptyEntries drops the empty piece after the final newline, so Last() and [^1] are
        // the last real output line.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Each row is one winning route. With prefs wiped, the save reports the stage just cleared and
    /// no ends.
    /// </summary>
    [Theory]
    [InlineData(1, "click OnClickCoin Coin#1;click OnClickCoin Coin#2;click OnClickCoin Coin#3;click OnClickCoin Coin#4;drop coin OnDropAtMarchant;drop coin OnDropAtMarchant;drop coin OnDropAtMarchant;drop coin OnDropAtMarchant;click OnClickSeiken")]
    [InlineData(2, "click OnClickGirl;drop paint OnDropPaintAtPoisonSlime PoisonSlime#1;drop paint OnDropPaintAtPoisonSlime PoisonSlime#2;click OnClickPoisonSlime PoisonSlime#1;click OnClickPoisonSlime PoisonSlime#2;click OnClickGedoku;drop gedoku OnDropAtGirl;click OnClickGirl;click OnClickSeiken")]
    [InlineData(3, "click OnClickBukiya;drop dokukesi OnDropPoisonSlime PoisonSlime#1;drop dokukesi OnDropPoisonSlime PoisonSlime#2;drop dokukesi OnDropPoisonSlime PoisonSlime#3;click OnClickPoisonSlime PoisonSlime#1;click OnClickPoisonSlime PoisonSlime#2;click OnClickPoisonSlime PoisonSlime#3;click OnClickCoin Coin#1;click OnClickCoin Coin#2;click OnClickCoin Coin#3;drop coin OnDropBukiya;drop coin OnDropBukiya;drop coin OnDropBukiya;choose 1;drop dokukesi OnDropGirl;click OnClickGirl;click OnClickSeiken")]
    [InlineData(4, "click OnClickSword;click OnClickHelm;choose 2;view 2;choose 1;choose 1;click OnClickSeiken")]
    [InlineData(5, "click OnClickElfOsa;choose 1;choose 0;click OnClickDaElfOsa;choose 1;drop pantsu OnDropElfOsa")]
    [InlineData(6, "click OnClickFood;drop food OnDropShoujo;click OnClickShoujo;choose 1;drop shoujo OnDropYadoya;choose 0;choose 1;click OnClickSeiken")]
    [InlineData(7, "click OnClickNondakure;click OnClickNondakure;click OnClickMaid;choose 0;drop kitanaiKagami OnDropMaid;drop sinjitsunoKagami OnDropOdoriko;click OnClickOdoriko;choose 1;click OnClickHansu;drop hiyaku OnDropOdoriko")]
    [InlineData(8, "click OnClickKen;click OnClickMaid;choose 1;drop kitanaiKen OnDropMaid;drop kireinaKen OnDropMizuumi;choose 3")]
    [InlineData(9, "click OnClickKen;drop ken OnDropTakeru;click OnClickNondakure;drop sinjitsunoKagami OnDropSontyou")]
    [InlineData(10, "click OnClickOnnaKishi;choose 0;drop onnnaKishi OnDropMonban;choose 1;choose 1;click OnClickMon")]
    [InlineData(11, "click OnClickMaken;choose 1;choose 1")]
    public void StageIsCleared(int stageNumber, string actions)
    {
        var lines = Play(stageNumber, actions);
        // For example, row 3 must end with "CLEAR 3" and then "saved: cleared=3 ends=".
        Assert.Equal(new[] { "CLEAR " + stageNumber, $"saved: cleared={stageNumber} ends=" }, lines.TakeLast(2));
    }

    [Fact]
    public void Stage12SwordsInOrderGiveTheNormalEnd()
    {
        // After all ten swords, choice 0 leads to the normal end, which is both shown and saved.
        var lines = Play(12, Swords + ";choose 0");
        Assert.Contains("END NORMAL", lines);
        Assert.Equal("saved: cleared=12 ends=NORMAL", lines.Last());
    }

    /// <summary>
    /// Each row leads to a losing end. With nothing cleared before, the save keeps cleared=0 and
    /// lists only the end just reached.
    /// </summary>
    [Theory]
    [InlineData(1, "click OnClickMaouSlime", "SLIME_TUYOI")]
    [InlineData(2, "click OnClickPoisonSlime PoisonSlime#1", "SLIME_POISON")]
    [InlineData(3, "click OnClickBukiya;click OnClickCoin Coin#1;click OnClickCoin Coin#2;click OnClickCoin Coin#3;drop coin OnDropBukiya;drop coin OnDropBukiya;drop coin OnDropBukiya;choose 0;click OnClickBukiyaSeiken", "NISE_SEIKEN")]
    [InlineData(4, "click OnClickHelm;choose 0", "WAKARERO")]
    [InlineData(4, "click OnClickHelm;choose 1", "ROLICON")]
    [InlineData(4, "click OnClickSword;click OnClickHelm;choose 2;view 2;choose 0", "SWORD_TATE")]
    [InlineData(4, "click OnClickSword;click OnClickHelm;choose 2;view 2;choose 1;choose 0", "HELM_KEN")]
    [InlineData(5, "click OnClickElfOsa;choose 0;click OnClickDaElfOsa;choose 0", "DARK_ELF")]
    [InlineData(6, "click OnClickShoujo;choose 0", "HOUTI")]
    [InlineData(6, "click OnClickFood;drop food OnDropShoujo;click OnClickShoujo;choose 1;drop shoujo OnDropYadoya;choose 0;choose 0", "HENTAI")]
    [InlineData(7, "click OnClickOdoriko", "OSAWARI")]
    [InlineData(7, "click OnClickNikki", "RAMIA_NIKKI")]
    [InlineData(7, "click OnClickMaou", "MAOU")]
    [InlineData(7, "click OnClickMaid;choose 1", "MAID_KOWAI")]
    [InlineData(8, "click OnClickKen;drop kitanaiKen OnDropMizuumi", "KITANAI_KEN")]
    [InlineData(8, "click OnClickKen;click OnClickMaid;choose 1;drop kitanaiKen OnDropMaid;drop kireinaKen OnDropMizuumi;choose 0", "YOKUBUKAI")]
    [InlineData(8, "click OnClickKen;click OnClickMaid;choose 1;drop kitanaiKen OnDropMaid;drop kireinaKen OnDropMizuumi;choose 1", "CHOTTO_YOKUBUKAI")]
    [InlineData(8, "click OnClickKen;click OnClickMaid;choose 1;drop kitanaiKen OnDropMaid;drop kireinaKen OnDropMizuumi;choose 2", "OMITOOSHI")]
    [InlineData(8, "click OnClickMaid;choose 0", "NANPA")]
    [InlineData(8, "click OnClickKen;drop kitanaiKen OnDropMaid", "JAMA")]
    [InlineData(9, "click OnClickNondakure;drop sinjitsunoKagami OnDropSontyou", "OROCHI_SIHAI")]
    [InlineData(9, "click OnClickTakeru;choose 0", "METUBOU")]
    [InlineData(10, "click OnClickOnnaKishi;choose 0;drop onnnaKishi OnDropMonban;choose 0", "kUKKORO")]
    [InlineData(10, "click OnClickOnnaKishi;choose 0;drop onnnaKishi OnDropMonban;choose 1;choose 0", "MONBAN_KONOMI")]
    [InlineData(10, "click OnClickOnnaKishi;choose 1", "MONBAN_KEKKON")]
    [InlineData(11, "click OnClickMaken;choose 0", "WAIBAN")]
    [InlineData(11, "click OnClickMaken;choose 1;choose 0", "USO")]
    [InlineData(12, Swords + ";choose 1", "HIKIKOMORI")]
    public void EndingIsShownAndSaved(int stageNumber, string actions, string end)
    {
        var lines = Play(stageNumber, actions);
        // For example, stage 1 with OnClickMaouSlime must finish with "END SLIME_TUYOI" and
        // "saved: cleared=0 ends=SLIME_TUYOI".
        Assert.Equal(new[] { "END " + end, "saved: cleared=0 ends=" + end }, lines.TakeLast(2));
    }

    [Fact]
    public void DropsUseOnlyTheDraggedItemAndConsumeAsAsked()
    {
        // Stage2: a drop on the girl with nothing dragged, or with the paint, leaves her poisoned;
        // the paint, not consumed, covers both slimes.
        var lines = Play(2, "click OnClickGirl;click OnDropAtGirl;drop paint OnDropAtGirl;click OnClickGirl;"
            + "drop paint OnDropPaintAtPoisonSlime PoisonSlime#1;drop paint OnDropPaintAtPoisonSlime PoisonSlime#2");
        // The line appears once for each OnClickGirl: the click before the two refused drops and
        // the click after them. So the girl's state is unchanged.
        Assert.Equal(2, lines.Count(line => line.EndsWith("没有想到我居然被毒史莱姆袭击了...虽然拼命的逃到这边来了")));
        // A "- " line marks a consumed item, so no "- paint" means the paint survives both drops.
        Assert.DoesNotContain("- paint", lines);

        // Stage3: the girl refuses the free herb and the first two slimes keep it; the last takes it.
        lines = Play(3, "click OnClickBukiya;drop dokukesi OnDropGirl;drop dokukesi OnDropPoisonSlime PoisonSlime#1;drop dokukesi OnDropPoisonSlime PoisonSlime#2;drop dokukesi OnDropPoisonSlime PoisonSlime#3");
        Assert.Contains("Right girlKao: 你不必在意我了，先去完成你的使命吧。", lines);
        // Across the whole play there is exactly one consumed item, despite four drops of the
        // herb.
        Assert.Equal(new[] { "- dokukesi" }, lines.Where(line => line.StartsWith("- ")));
        // The consumption comes from the third slime's drop. It sits second to last because one
        // more line follows it.
        Assert.Equal("- dokukesi", lines[^2]);
    }

    [Fact]
    public void RetryStartsTheStageAnew()
    {
        // Three coins are given before the loss, then one after the retry. If the coin count
        // carried over, that fourth coin would reach the four that the winning route in
        // StageIsCleared gives.
        var lines = Play(1, "click OnClickCoin Coin#1;click OnClickCoin Coin#2;click OnClickCoin Coin#3;drop coin OnDropAtMarchant;drop coin OnDropAtMarchant;drop coin OnDropAtMarchant;click OnClickSlime Slime#1;click OnClickMaouSlime;click OnClickRetry;click OnClickSlime Slime#1;click OnClickCoin Coin#1;drop coin OnDropAtMarchant");
        var retry = Array.IndexOf(lines, "END SLIME_TUYOI");
        // The line right after the end is the stage's opening line, so the retry replays the stage
        // from its start.
        Assert.Equal("Left yuushaKao: 唔...这里是哪里？", lines[retry + 1]);
        // The merchant's line for handing over the sword never appears, which shows the coin count
        // was reset by the retry.
        Assert.DoesNotContain(lines, line => line.Contains("这把剑是你的了"));

        // The chief and the boss get their scale back with its depth, which raycasts need.
        Play(9, "click OnClickNondakure;drop sinjitsunoKagami OnDropSontyou;click OnClickRetry", out var player);
        // stages is zero-based, so index 8 holds the stage 9 object. The chief's z scale must be 1
        // again after the retry.
        Assert.Equal(1, ((Stage9)player.scene.stages[8]).sontyou.transform.localScale.z);
        Play(4, "click OnClickHelm;choose 0;click OnClickRetry", out player);
        // Index 3 holds the stage 4 object, whose koyakku object gets the same check.
        Assert.Equal(1, ((Stage4)player.scene.stages[3]).koyakku.transform.localScale.z);
    }

    [Fact]
    public void StageClearNeverLowersTheSavedStage()
    {
        // This saves cleared=11; prefs are not wiped between the two plays in one test.
        Play(11, "click OnClickMaken;choose 1;choose 1");
        var lines = Play(5, "click OnClickElfOsa;choose 0;click OnClickDaElfOsa;choose 1;drop pantsu OnDropElfOsa");
        // Clearing stage 5 afterwards must leave the saved stage at 11 rather than lower it to 5.
        Assert.Equal(new[] { "CLEAR 5", "saved: cleared=11 ends=" }, lines.TakeLast(2));
    }

    [Fact]
    public void Stage12IgnoresASwordOutOfOrder()
    {
        // The first LastKen#2 comes before LastKen#1 and must be ignored. The LastKen#2 after
        // LastKen#1 is accepted.
        var lines = Play(12, "drop LastKen#2 OnDropMaou;drop LastKen#1 OnDropMaou;drop LastKen#2 OnDropMaou");
        var first = Array.IndexOf(lines, "Left yuushaKao: 这是从让我火大的武器店店主那拿到的剑！！");
        var second = Array.IndexOf(lines, "Left yuushaKao: 这是女骑士捡到的剑！！");
        Assert.True(first >= 0 && second > first);
        // Only one line for the second sword shows that the out-of-order drop produced nothing.
        Assert.Single(lines, line => line.EndsWith("这是女骑士捡到的剑！！"));
    }

    [Fact]
    public void Stage12OffersTheTrueEndOnlyOnceEveryOtherEndIsReached()
    {
        // On a fresh save only the normal end is known, so two choices are offered and the panel
        // stays hidden.
        var lines = Play(12, Swords + ";choose 0", out var player);
        Assert.Contains("? 0) 与公主决斗 | 1) 逃跑", lines);
        Assert.False(player.scene.stageScreenMgr.newOpPanelRoot.activeSelf);

        // Every end except NORMAL and TRUE is marked as reached. NORMAL is recorded by the next
        // play's own choice 0.
        foreach (var type in Enum.GetValues<Ends.EndType>().Where(type => type != Ends.EndType.NORMAL && type != Ends.EndType.TRUE))
        {
            PlayerPrefs.SetInt("End_" + type, 1);
        }
        // The previous play's NORMAL is still in prefs, so with these the set of other ends is
        // complete and the new panel shows.
        Play(12, Swords + ";choose 0", out player);
        Assert.True(player.scene.stageScreenMgr.newOpPanelRoot.activeSelf);
        // The same Player keeps taking lines after its first run ended, so the panel's handler can
        // be clicked.
        Assert.True(player.Play(new[] { "click OnClickNewOpPanel" }));

        lines = Play(12, Swords + ";choose 2");
        // With every other end saved, a third choice is offered.
        Assert.Contains("? 0) 与公主决斗 | 1) 逃跑 | 2) 从了公主", lines);
        // The saved line follows the end, so "END TRUE" is second to last.
        Assert.Equal("END TRUE", lines[^2]);
        // NORMAL and TRUE come last in the saved list, NORMAL before TRUE.
        Assert.EndsWith(",NORMAL,TRUE", lines.Last());
    }
}
