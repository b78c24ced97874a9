/*
 * Runs one puzzle stage as a set of click and drop handlers, each of which starts a dialogue
 * coroutine through Novel. The intended path is: click the sword to get the dirty sword, win over
 * the maid with the second option, drop the dirty sword on her to swap it for the clean one, then
 * drop the clean sword on the lake and pick the last answer to clear the stage. Two flags,
 * negiratta and kireinaKenGot, carry that progress between handlers. Most other choices or drops
 * lead to an ending through GoToEnd. OnEnable resets the pool scale, the sword and both flags each
 * time the stage is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 神秘的湖与精灵ちゃん！ステージのクラス
/// </summary>
public class Stage8 : Stage
{
    /// <summary>
    /// 在没进圣剑池时可拾取的剑的对象
    /// </summary>
    public GameObject ken;

    /// <summary>
    /// 圣剑池（转换前）
    /// </summary>
    public RectTransform sei;

    /// <summary>
    /// 小汚い剣
    /// </summary>
    public ItemDef kitanaiKenDef;

    /// <summary>
    /// 綺麗な剣
    /// </summary>
    public ItemDef kireinaKenDef;

    /// <summary>
    /// 精灵的表情
    /// </summary>
    public Sprite seiKao;

    /// <summary>
    /// 女仆的表情
    /// </summary>
    public Sprite maidKao;

    /// <summary>
    /// 火之精灵的表情
    /// </summary>
    public Sprite hinoSeiKao;

    /// <summary>
    /// 噓の精灵的表情
    /// </summary>
    public Sprite kazenoSeiKao;

    /// <summary>
    /// 圣剑池的初始Y尺寸
    /// </summary>
    float? originalSeiScaleY;

    private void OnEnable()
    {
        // The full Y scale is captured only on the first enable. Later enables find it already
        // collapsed to 0 by the next lines, so reading it again would store 0 and the pool could
        // never grow back.
        if (originalSeiScaleY == null)
        {
            originalSeiScaleY = sei.localScale.y;
        }
        // Y is flattened to 0 so the pool stays hidden until a sword is dropped on the lake.
        sei.localScale = new Vector3(sei.localScale.x, 0, 1);
        // Restores the pickable sword and clears both progress flags so a replay starts from the
        // beginning.
        ken.SetActive(true);
        negiratta = false;
        kireinaKenGot = false;
    }

    /// <summary>
    /// 单击湖时
    /// </summary>
    public void OnClickMizuumi()
    {
        Novel(ClickMizuumi());
    }

    /// <summary>
    /// 单击湖时
    /// </summary>
    /// <returns></returns>
    IEnumerator ClickMizuumi()
    {
        yield return Msg("啊...真是慵懒的一天啊...", seiKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("虽然每天都有来扔斧子的樵夫，很烦人。", seiKao, NewNovelScreenMgr.FaceType.Right);
    }

    /// <summary>
    /// 单击火之精灵时
    /// </summary>
    public void OnClickHi()
    {
        Novel(ClickHi());
    }

    /// <summary>
    /// 单击火之精灵时
    /// </summary>
    /// <returns></returns>
    IEnumerator ClickHi()
    {
        yield return Msg("你好我是火之精灵！！", hinoSeiKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("和湖之精灵对话的时候你还是小心点比较好，那家伙可是超级饥渴哦。", hinoSeiKao, NewNovelScreenMgr.FaceType.Right);
    }

    /// <summary>
    /// 单击噓之精灵时
    /// </summary>
    public void OnClickKaze()
    {
        Novel(ClickKaze());
    }

    /// <summary>
    /// 单击噓之精灵时
    /// </summary>
    /// <returns></returns>
    IEnumerator ClickKaze()
    {
        yield return Msg("要是想让女孩子帮忙的话，首先肯定要哄好她。", kazenoSeiKao, NewNovelScreenMgr.FaceType.Right);
    }

    /// <summary>
    /// 拖动剑到湖上时
    /// </summary>
    public void OnDropMizuumi()
    {
        Novel(DropMizuumi());
    }

    /// <summary>
    /// 拖动剑到湖上时
    /// </summary>
    /// <returns></returns>
    IEnumerator DropMizuumi()
    {
        //脏剑
        bool useKitanaiKen = stageScreenMgr.UseItem(kitanaiKenDef.itemName);
        if (useKitanaiKen)
        {
            var seq = DOTween.Sequence();
            // Grows the pool back to its stored height over 1 second and waits for it to finish.
            // The cast depends on OnEnable having filled originalSeiScaleY.
            yield return Seq(seq.Append(sei.DOScaleY((float)originalSeiScaleY, 1)));
            // Shakes this stage's RectTransform for 1 second with strength 30. The tween is played
            // but not yielded, so it runs while the messages appear.
            DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1, 30)).Play();
            App.instance.PlaySE(App.instance.bodyblowSE);
            yield return Msg("喂——！！！", seiKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("为毛要把这么脏的剑丢进湖里！！想打架吗！", seiKao, NewNovelScreenMgr.FaceType.Right);
            yield return stageScreenMgr.GoToEnd(Ends.EndType.KITANAI_KEN);
            yield break;
        }
        //干净的剑
        bool useKireinaKen = stageScreenMgr.UseItem(kireinaKenDef.itemName);
        if (useKireinaKen)
        {
            var seq2 = DOTween.Sequence();
            yield return Seq(seq2.Append(sei.DOScaleY((float)originalSeiScaleY, 1)));
            yield return Msg("哈...真无聊啊...又来...", seiKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("你好，请问你掉的是这把金剑呢还是这把银剑呢？", seiKao, NewNovelScreenMgr.FaceType.Right, false);
            // Options sets selectedOptionIndex in argument order: 0 gold, 1 silver, 2 plain, 3 the
            // invitation. Only index 3 leads to StageClear, and every other index ends the game.
            yield return Options("金之剑", "银之剑", "普通的剑", "你、真可爱啊。\r\n可以的话要不要和我去旅馆？");
            HideMsgPanel();
            if (selectedOptionIndex == 0)
            {
                DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1, 30)).Play();
                App.instance.PlaySE(App.instance.bodyblowSE);
                yield return Msg("你这家伙真贪心啊！垃圾混蛋！！", seiKao, NewNovelScreenMgr.FaceType.Right);
                yield return stageScreenMgr.GoToEnd(Ends.EndType.YOKUBUKAI);
            }
            else if (selectedOptionIndex == 1)
            {
                DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1, 30)).Play();
                App.instance.PlaySE(App.instance.bodyblowSE);
                yield return Msg("你这家伙贪心都贪不多！真是个废物混蛋！！", seiKao, NewNovelScreenMgr.FaceType.Right);
                yield return stageScreenMgr.GoToEnd(Ends.EndType.CHOTTO_YOKUBUKAI);
            }
            else if (selectedOptionIndex == 2)
            {
                // The honest answer also fails. A first line is shown, then the shake and second
                // line reverse it before the OMITOOSHI ending.
                yield return Msg("你真是诚实啊...", seiKao, NewNovelScreenMgr.FaceType.Right);
                DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1, 30)).Play();
                App.instance.PlaySE(App.instance.bodyblowSE);
                yield return Msg("——你觉得我会这么想吗！？", seiKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("反正是个人都知道这个故事套路吧！我早就已经看穿你内心的想法了！！", seiKao, NewNovelScreenMgr.FaceType.Right);
                yield return stageScreenMgr.GoToEnd(Ends.EndType.OMITOOSHI);
            }
            else
            {
                // The winning branch switches the background music before the closing lines, then
                // calls StageClear.
                App.instance.PlayBGM(App.instance.kaiketuBGM);
                yield return Msg("啊...（心跳），第一次有人类对我这么说...", seiKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("如果我可以的话，就请带我去吧。", seiKao, NewNovelScreenMgr.FaceType.Right);
                yield return Msg("对啦，这是掉进湖里的圣剑，不介意的话请收下。", seiKao, NewNovelScreenMgr.FaceType.Right);
                stageScreenMgr.StageClear();
            }
        }
    }

    /// <summary>
    /// 女仆生气了么
    /// </summary>
    bool negiratta;

    /// <summary>
    /// 是否已经得到过了綺麗な剣
    /// </summary>
    bool kireinaKenGot;

    /// <summary>
    /// 单击女仆时
    /// </summary>
    public void OnClickMaid()
    {
        Novel(ClickMaid());
    }

    /// <summary>
    /// 单击女仆时
    /// </summary>
    /// <returns></returns>
    IEnumerator ClickMaid()
    {
        // Once negiratta is set, clicking the maid does nothing. This stops the option with an
        // ending from being offered again after she has been won over.
        if (negiratta) yield break;
        yield return Msg("今天我拿到了假期，我正在休息，啊真闲啊...", maidKao, NewNovelScreenMgr.FaceType.Right, false);
        yield return Options("和我一起玩吧", "每天都辛苦你了");
        HideMsgPanel();
        //「一緒に遊ぼうよ」
        if (selectedOptionIndex == 0)
        {
            yield return Msg("明明是勇者居然到处搭讪...", maidKao, NewNovelScreenMgr.FaceType.Right);
            DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1, 30)).Play();
            App.instance.PlaySE(App.instance.okorareruSE);
            yield return Msg("你要是有这个闲工夫就滚去收集圣剑啊！！", maidKao, NewNovelScreenMgr.FaceType.Right);
            yield return stageScreenMgr.GoToEnd(Ends.EndType.NANPA);
        }
        //「いつもご苦労さま」
        else
        {
            yield return Msg("收到了勇者的嘘寒问暖啥的...虽然心情很复杂但是又有点高兴！", maidKao, NewNovelScreenMgr.FaceType.Right);
            negiratta = true;
        }
    }
    
    /// <summary>
    /// 将正在手持的小汚い剣丢到女仆身上时
    /// </summary>
    public void OnDropMaid()
    {
        Novel(DropMaid());
    }

    /// <summary>
    /// 将正在手持的小汚い剣丢到女仆身上时
    /// </summary>
    /// <returns></returns>
    IEnumerator DropMaid()
    {
        // After the clean sword is received, further drops here exit before UseItem, so the dirty
        // sword is neither taken nor sent to an ending.
        if (kireinaKenGot)
            yield break;
        bool useKitanaiken = stageScreenMgr.UseItem(kitanaiKenDef.itemName);
        if (useKitanaiken)
        {
            // With negiratta set, the dirty sword consumed above is replaced by the clean one
            // through GetItem. Without it, the same drop ends the game with JAMA.
            if (negiratta)
            {
                yield return Msg("这是什么？真脏啊，可以的话我来帮你清理下吧！", maidKao, NewNovelScreenMgr.FaceType.Right);
                yield return GetItem(kireinaKenDef);
                // Set only after GetItem finishes, so an interrupted exchange does not block a
                // retry.
                kireinaKenGot = true;
                yield break;
            }

            DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1, 30)).Play();
            App.instance.PlaySE(App.instance.okorareruSE);
            yield return Msg("今天我全天休息！妨碍女孩子私人休息时间的人都是不可原谅的！！", maidKao, NewNovelScreenMgr.FaceType.Right);
            yield return stageScreenMgr.GoToEnd(Ends.EndType.JAMA);
        }
    }

    /// <summary>
    /// 单击剑时
    /// </summary>
    public void OnClickKen()
    {
        Novel(ClickKen());
    }

    /// <summary>
    /// 单击剑时
    /// </summary>
    /// <returns></returns>
    IEnumerator ClickKen()
    {
        // The sword object is hidden before the item is granted, so it can be picked up once per
        // enable. OnEnable turns it back on.
        ken.SetActive(false);
        yield return GetItem(kitanaiKenDef);
    }
}
