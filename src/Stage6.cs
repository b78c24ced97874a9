/*
 * Runs a rescue puzzle with several endings. Taking the food and dropping it on the girl's image
 * unlocks a second choice when the girl is clicked; choosing it turns her into an inventory item,
 * and dropping that item on the inn plays a blackout night scene. After the night, one answer
 * fades in `kishidan` and goes to the HENTAI end, and the other reveals `seiken`. Three flags
 * carry progress between these separate coroutines, and OnEnable resets them so every entry into
 * the stage starts fresh. The public handlers only wrap their coroutines in Novel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Stage6 : Stage
{
    /* public変数 */
    public ItemDef foodDef;
    public ItemDef shoujoDef;
    public GameObject food;
    public Image shoujo;
    public Image kishidan;
    public Image seiken;
    public GameObject shoujoFood;
    public Sprite yuushakao, mazokukao, yadoyaKao, kishidanKao;

    /// <summary>
    /// Set only after the girl has been turned into an item; ClickShoujo then exits at once.
    /// </summary>
    private bool tasuketa;
    /// <summary>
    /// Set once the food is consumed on the girl; it decides whether the rescue option is offered
    /// and keeps a second drop from consuming more food.
    /// </summary>
    private bool foodKabuseta;
    /// <summary>
    /// Set only at the end of the inn branch that shows `seiken`; after that, both inn click and
    /// inn drop do nothing.
    /// </summary>
    private bool tomatta;
    private Vector3? originalKishidanScale;

    void OnEnable()
    {
        // Example: a starting scale of (2,2,1) is stored, then reset to (1,1,1); on re-enable the
        // stored (2,2,1) is kept and later used as the DOScale target in DropYadoya.
        originalKishidanScale = originalKishidanScale ?? kishidan.GetComponent<RectTransform>().localScale;
        kishidan.GetComponent<RectTransform>().localScale = Vector3.one;
        food.SetActive(true);
        tasuketa = false;
        foodKabuseta = false;
        tomatta = false;
        shoujo.gameObject.SetActive(true);
        shoujoFood.SetActive(false);
        food.SetActive(true);
        kishidan.gameObject.SetActive(false);
        // Alpha starts at 0 so the later DOFade(1f) calls fade these images in from invisible.
        Globals.SetAlpha(kishidan, 0f);
        seiken.gameObject.SetActive(false);
        Globals.SetAlpha(seiken, 0f);
    }

    /* 変数初期化系１ */
    public override void OnStart()
    {
        Novel(Op());
    }

    IEnumerator Op()
    {
        yield return Msg("有点累了呢...总之先去附近的旅店休息下吧...",
            yuushakao, NewNovelScreenMgr.FaceType.Left, true);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("那边是...有少女倒在地上了？",
            yuushakao, NewNovelScreenMgr.FaceType.Left, true);
    }

    //少女クリック
    public void OnClickShoujo()
    {
        Novel(ClickShoujo());
    }

    IEnumerator ClickShoujo()
    {
        if (tasuketa) yield break;

        yield return Msg("呜呜呜...好痛啊。",
            mazokukao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("这个头上的角是魔族吗...？看来是被人类收拾了，好可怜。",
            yuushakao, NewNovelScreenMgr.FaceType.Left, false);

        // Index 0 is always "放置不管", and "救她" exists at index 1 only after the food drop, so
        // without food the only possible pick ends the game.
        List<string> options = new List<string>();
        options.Add("放置不管");
        if (foodKabuseta) options.Add("救她");

        yield return Options(options.ToArray());
        HideMsgPanel();

        // Every index other than 0 falls through to the rescue path.
        if (selectedOptionIndex == 0)
        {
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.HOUTI, GameOverTodome());
            yield break;
        }

        // 少女を助けるを選んだ

        yield return Msg("只要带上这个头巾，别人就分辨不出你是魔族了...",
            yuushakao, NewNovelScreenMgr.FaceType.Left, true);
        yield return Msg("乖乖的，我现在就带你去旅馆休息。",
            yuushakao, NewNovelScreenMgr.FaceType.Left, true);

        //OBJ消去
        shoujo.gameObject.SetActive(false);

        yield return GetItem(shoujoDef);

        // Set after GetItem finishes, so a coroutine cut short before this point leaves the girl
        // clickable again.
        tasuketa = true;
    }

    public void OnDropShoujo()
    {
        // Runs synchronously rather than through Novel; the guard stops repeat drops.
        if (foodKabuseta) return;

        bool used = stageScreenMgr.UseItem(foodDef.itemName, consumeItem: true);
        // When UseItem reports false, no state changes and the food-on-girl image stays hidden.
        if (!used) return;

        foodKabuseta = true;
        shoujoFood.SetActive(true);
    }

    IEnumerator GameOverTodome()
    {
        yield return Msg("无视受伤的少女后，勇者因强烈的罪恶感不断被噩梦折磨。",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("随后，勇者向在旅途中偶然遇到的少女的母亲，献出了自己的生命。",
            null, NewNovelScreenMgr.FaceType.None, true);
    }


    // 食べ物クリック
    public void OnClickFood()
    {
        Novel(ClickFood());
    }

    IEnumerator ClickFood()
    {
        // No flag guards this; the object is hidden before the item is granted.
        food.SetActive(false);
        yield return GetItem(foodDef);
    }


    //宿屋クリック
    public void OnClickYadoya()
    {
        Novel(ClickYadoya());
    }

    IEnumerator ClickYadoya()
    {
        if (tomatta) yield break;

        yield return Msg("我们的旅馆，是带女性来的客人专用的旅馆。",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("并，并不是那种为了XX用的可疑的旅馆哦!",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("在我们这休息一晚的话，什么样的疲劳都会消失哦。",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
    }


    #region 宿屋（Stage6）

    public void OnDropYadoya()
    {
        Novel(DropYadoya());
    }
    IEnumerator DropYadoya()
    {
        if (tomatta) yield break;

        // Passes false for consumeItem, unlike the food drop, and continues only if UseItem
        // returns true.
        bool use = stageScreenMgr.UseItem(shoujoDef.itemName, consumeItem: false);
        if (!use) yield break;

        yield return Msg("客，客人！你原来有这种癖好吗...嘛，反正不关我事啦...",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("在旅馆休息了",
            null, NewNovelScreenMgr.FaceType.None, false);
        yield return Options(new string[] { "是", "否" });
        HideMsgPanel();

        // Index 1 "否" leaves `tomatta` false, so the girl can be dropped on the inn again.
        if (selectedOptionIndex == 1) yield break;

        Image filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
        filterImage.gameObject.SetActive(true);
        // The filter starts as transparent black and fades to opaque over 2 s; the BGM fade is
        // joined so it runs in parallel, and only when audio is enabled.
        filterImage.color = new Color32(0, 0, 0, 0);
        var seq = DOTween.Sequence()
            .Append(filterImage.DOFade(1f, 2f));
        if (App.enabledAudio)
        {
            seq.Join(App.instance.FadeoutBGM(1f));
        }
        yield return Seq(seq);
        yield return new WaitForSeconds(1.0f);
        yield return Msg("勇者大人...谢谢你帮助了身为魔族的我...",
            mazokukao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("我以后一定会报答你的。",
            mazokukao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("不用客气...",
            yuushakao, NewNovelScreenMgr.FaceType.Left, true);
        yield return new WaitForSeconds(1.0f);
        App.instance.PlaySE(App.instance.yadoyaSE);
        yield return new WaitForSeconds(8f);
        // Mirrors the blackout in reverse; the filter is deactivated only after it is fully
        // transparent again.
        seq = DOTween.Sequence()
            .Append(filterImage.DOFade(0f, 2f));
        if (App.enabledAudio)
        {
            seq.Join(App.instance.FadeinBGM(1f));
        }
        yield return Seq(seq);
        filterImage.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("昨晚您玩的开心吗？",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, false);
        yield return Options(new string[] { "是", "否" });
        HideMsgPanel();

        // Index 0 "是": `kishidan` fades in while scaling from Vector3.one back to the scale stored
        // in OnEnable, then the HENTAI end is shown.
        if (selectedOptionIndex == 0)
        {
            kishidan.gameObject.SetActive(true);
            seq = DOTween.Sequence()
                .Append(kishidan.DOFade(1f, 1f))
                .Join(kishidan.GetComponent<RectTransform>().DOScale(originalKishidanScale.Value, 1f));
            yield return Seq(seq);

            yield return Msg("无耻之徒！！居然与这么可爱的少女...做开心的事...你这变态勇者！！",
                kishidanKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return stageScreenMgr.GoToEnd(Ends.EndType.HENTAI, true);
            yield break;
        }

        // 性交を選ばなかった時の続き

        yield return Msg("啊！？难不成只是单纯的帮助了这位受伤的少女！？",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("你真是个好人勇者啊...难怪一直没有女朋友。",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("话说回来，在勇者大人您睡觉的时候，有个客人要我把这把剑给你。",
            yadoyaKao, NewNovelScreenMgr.FaceType.Right, true);
        seiken.gameObject.SetActive(true);
        seq = DOTween.Sequence()
            .Append(seiken.DOFade(1f, 1f));
        yield return Seq(seq);
        // Set last, so the sword scene only counts as done once the fade-in has completed.
        tomatta = true;
    }
    #endregion
}
