/*
 * Runs the elf villages' dialogue and a fetch chain between the two chiefs. ClickElfOsa keeps
 * offering its choice until the player agrees, then sets pantsuTottekoiYes. ClickDaElfOsa goes
 * past its opening lines only once that flag is set, and its option 1 grants pantsuDef and sets
 * pantsuMoratta. Dropping an item on the elf chief calls UseItem with pantsuDef's name, and only a
 * true result leads to StageClear. OnEnable clears both flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Stage5 : Stage
{
    public ItemDef pantsuDef;

    bool pantsuTottekoiYes; // 是否答应去取内裤
    bool pantsuMoratta; // 是否获得内裤

    public Sprite elfKao;
    public Sprite elfOsaKao;
    public Sprite daElfKao;
    public Sprite daElfOsaKao;

    private void OnEnable()
    {
        pantsuTottekoiYes = false;
        pantsuMoratta = false;
    }

    // 精灵看板
    public void OnClickElf1()
    {
        MsgNovel("这里是精灵的村落。", elfKao, NewNovelScreenMgr.FaceType.Right);
    }

    public void OnClickElf2()
    {
        MsgNovel("我们的村长似乎与暗精灵村的村长关系不太好...这是为什么呢？", elfKao, NewNovelScreenMgr.FaceType.Right);
    }

    public void OnClickElf3()
    {
        MsgNovel(elfKao, NewNovelScreenMgr.FaceType.Right, new string[] {
            "据传言说我们的村长和暗精灵村长纳迪娅在搞百合呢。",
            "...嘿嘿骗你的♪怎么可能会有这种事呢...对吧？",
        });
    }

    IEnumerator ClickElfOsa()
    {
        // After the player has agreed, clicking the chief does nothing.
        if (pantsuTottekoiYes) yield break;
        yield return Msg("怎么，你在寻找圣剑吗？",
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("话说我觉得我好像捡到了类似圣剑的东西哦。", 
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("什么？你说你想要？", 
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("那么，就帮我骚扰下暗精灵村长吧。",
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("比如，像是和她要内裤这种...",
            elfOsaKao, NewNovelScreenMgr.FaceType.Right);
        // The loop leaves only on option 0. Option 1 waits 0.25 s and shows the same two options
        // again, so refusing never ends this dialogue.
        while (true)
        {
            yield return Options(new string[] {
                "是",
                "否"
        });
            if (selectedOptionIndex == 0) break;
            else if (selectedOptionIndex == 1) yield return new WaitForSeconds(.25f);
        }
        // The panel is hidden after a choice is made and before the chief's next line.
        HideMsgPanel();
        yield return Msg("你也是蛮腹黑的嘛，不过别在意，毕竟对暗精灵实施骚扰是善行的一种嘛。",
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        // The flag is set only after the closing line has played.
        pantsuTottekoiYes = true;
    }

    public void OnClickElfOsa()
    {
        Novel(ClickElfOsa());
    }

    IEnumerator DropElsOsa()
    {
        // If UseItem returns false, the coroutine ends with no dialogue and the stage is not
        // cleared.
        bool use = stageScreenMgr.UseItem(pantsuDef.itemName, true);
        if (!use) yield break;
        yield return Msg("呜哦！？", elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("真，真的拿来了啊...我没有想到你真的能把内裤拿来给我。", 
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("这个内裤我会严加保管的，然后作为等价交换这把剑给你。", 
            elfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        // This is the only place in this class that clears the stage.
        stageScreenMgr.StageClear();
    }

    public void OnDropElfOsa()
    {
        Novel(DropElsOsa());
    }

    // 暗精灵看板
    public void OnClickDaElf1()
    {
        MsgNovel("这里是暗精灵的村落。", daElfKao, NewNovelScreenMgr.FaceType.Right);
    }

    public void OnClickDaElf2()
    {
        MsgNovel(daElfKao, NewNovelScreenMgr.FaceType.Right, new string[] {
            "我们村的村长和精灵村的村长关系很差呢...",
            "果真和胸部大小不同的人友好相处很难呢。"
        });
    }

    public void OnClickDaElf3()
    {
        MsgNovel(daElfKao, NewNovelScreenMgr.FaceType.Right, new string[] {
            "有传言说我村村长喜欢魁梧顽强勇敢的男人...",
            "你是勇者吗？那真是最符合她胃口的那种了。",
        });
    }

    IEnumerator ClickDaElfOsa()
    {
        // Once the item has been received, the dark elf chief gives no more dialogue.
        if (pantsuMoratta) yield break;
        yield return Msg("怎么，你在寻找圣剑吗？",
            daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("说起来，那边的精灵村长似乎捡到了个类似圣剑的东西正沾沾自喜呢。",
            daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
        // Until the elf chief's request has been accepted, only the two opening lines play.
        if (!pantsuTottekoiYes) yield break;
        yield return Msg("所以，你来找我到底有什么事？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Options(new string[] {
            "请给我内裤",
            "说明事情缘由"
        });
        if (selectedOptionIndex == 0)
        {
            yield return Msg("你要做什么！？居然让我给你内裤？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("也，也就是说，这是你想和我交往的信号吗？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            // Option 0 ends the stage with the DARK_ELF game over and GameOverTsukiau as its
            // narration.
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.DARK_ELF, GameOverTsukiau());
        }
        else if (selectedOptionIndex == 1)
        {
            yield return Msg("什么！？你被精灵村长派来骚扰我！？", daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("你能和我说这些...看来你是个诚实的人，我很中意你。",
                daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("但是居然让人类过来骚扰我，" +
                 "那家伙也真是让人无奈啊。一点作为精灵的骄傲都没有啊。",
                 daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("...不过说到骚扰。我想到个好点子，你把这个交给她吧。",
                daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return GetItem(pantsuDef);
            yield return Msg("这是不久前偷偷跑到村子的变态头上戴的内裤。", 
                daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("只要把这个交给她的话，应该就没有问题了。", 
                daElfOsaKao, NewNovelScreenMgr.FaceType.Right, true);
            // This is set after the last line, which stops further clicks from granting pantsuDef
            // again.
            pantsuMoratta = true;
        }
    }

    IEnumerator GameOverTsukiau()
    {
        yield return Msg("之后，勇者就在暗精灵村，成了暗精灵村长的夫婿，过上了幸福的生活。", null, NewNovelScreenMgr.FaceType.None, true);
    }

    public void OnClickDaElfOsa()
    {
        Novel(ClickDaElfOsa());
    }
}
