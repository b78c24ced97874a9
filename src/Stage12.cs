/*
 * Runs the final chapter as a scripted scene: the player drags the collected swords onto the demon
 * king in a fixed order, and then a branching finale ends in one of three outcomes. OnEnable
 * resets the visuals and the sword counter. OnStart then plays the opening dialogue, and the event
 * trigger calls OnDropMaou for each drop. Each correct drop plays a hit and advances
 * nextNeedLastKenStageNumber. The tenth sword, or the debug skip button, leads into MaouTaosu.
 * That coroutine ends in a choice among a duel (normal end), fleeing (game over) and obeying
 * (Sitagau, the true end). The PlayerPrefs key "AllEnd" both gates the third option and is set
 * when the new opening is unlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

// 第12章
public class Stage12 : Stage
{
    /// <summary>
    /// Speaker portraits passed to Msg, so the message panel shows who is talking; null is passed
    /// instead for narration.
    /// </summary>
    public Sprite maouKao;
    public Sprite yuushaKao;
    public Sprite girlKao;
    public Sprite himeKao;

    /// <summary>
    /// Holds the sword objects. OnEnable sets its alpha to 0, and the opening fades it to 1 before
    /// the drag phase. Awake also collects lastKens from its children.
    /// </summary>
    public CanvasGroup kens;
    public RectTransform maou;
    public RectTransform girl;
    /// <summary>
    /// Nullable so that the first OnEnable can record the layout position. Later enables put the
    /// girl back there, because the finale moves her with DOLocalMove calls.
    /// </summary>
    Vector2? girlOriginalPosition;
    /// <summary>
    /// The two looks of the same girl object: MaouTaosu swaps in himeSprite halfway through a spin,
    /// and OnEnable restores girlSprite.
    /// </summary>
    public Sprite girlSprite;
    public Sprite himeSprite;

    /// <summary>
    /// Collected with includeInactive true, because dropped swords are deactivated and must still
    /// be found so that OnEnable can reactivate them.
    /// </summary>
    LastKen[] lastKens;

    /// <summary>
    /// The stageNumber the next dropped sword must carry, counting 1 through 10; 10 triggers the
    /// finishing blow.
    /// </summary>
    int nextNeedLastKenStageNumber;

    /// <summary>
    /// Shows the finishing-blow frames from lastSlashes at 0.06 s per frame. Ordinary hits instead
    /// animate the demon king's "Slash" child with slashes at 0.03 s.
    /// </summary>
    public Image lastSlash;
    /// <summary>
    /// Visible only when the debug menu flag is on, and hidden again once the finale starts, so it
    /// cannot restart MaouTaosu mid-scene.
    /// </summary>
    public GameObject skipBtn;
    public Sprite[] slashes;
    public Sprite[] lastSlashes;

    /// <summary>
    /// The ending overlay; endingIllust inside it gets normalEndImage or trueEndImage depending on
    /// the branch.
    /// </summary>
    public CanvasGroup ending;
    public CanvasGroup endingIllust;

    /// <summary>
    /// Shown after the normal end when the new opening cannot be unlocked yet; OnClickInfoPanel
    /// closes it.
    /// </summary>
    public GameObject infoPanelRoot;

    public Sprite[] fukkatuSprites;
    public Image fukkatu;

    public Sprite normalEndImage;
    public Sprite trueEndImage;

    /// <summary>
    /// Runs once before the first OnEnable, so lastKens is filled by the time the reset loop walks
    /// it.
    /// </summary>
    void Awake()
    {
        lastKens = kens.GetComponentsInChildren<LastKen>(true);
    }

    /// <summary>
    /// Resets everything the previous playthrough of this stage changed, so replaying starts from
    /// the same state.
    /// </summary>
    void OnEnable()
    {
        skipBtn.SetActive(App.instance.showDebugMenu);
        ending.gameObject.SetActive(false);
        infoPanelRoot.SetActive(false);
        kens.alpha = 0;
        foreach (var lastKen in lastKens)
        {
            lastKen.gameObject.SetActive(true);
        }
        // On the first enable the value is null, so the current position is stored. On every later
        // enable the stored value is written back, undoing moves such as the slide to x 245 in
        // Sitagau.
        if (girlOriginalPosition == null)
        {
            girlOriginalPosition = girl.anchoredPosition;
        }
        else
        {
            girl.anchoredPosition = girlOriginalPosition.Value;
        }
        // The finale fades the demon king to alpha 0, so the reset must restore full opacity.
        maou.GetComponent<Image>().SetAlpha(1);
        girl.GetComponent<Image>().sprite = girlSprite;
        girl.GetComponent<Image>().SetNativeSize();
        // 0.8 is the girl's resting scale; the interjection in Op grows her to 0.85 and shrinks
        // her back, and the princess form uses 0.52.
        girl.localScale = new Vector3(0.8f, 0.8f, 1.0f);
        nextNeedLastKenStageNumber = 1;
    }

    /// <summary>
    /// Novel runs the opening coroutine; the sword phase starts when it finishes, by which point
    /// kens has been faded in.
    /// </summary>
    public override void OnStart()
    {
        Novel(Op());
    }



    IEnumerator Op()
    {
        yield return Msg("勇者啊...你终于通过了我的所有试炼，到达了这里呢...", maouKao);
        yield return Msg("接下来只要打倒了我，一切就该结束了。", maouKao);
        yield return Msg("没错！来吧，我一定要打倒你然后回去和公主结婚！", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.4f);
        yield return Msg("嘛，你先冷静一下。", maouKao);
        yield return Msg("其实勇者啊，如果是你的话我很愿意将这个国家送给你，所以你可以就此收手吗？", maouKao);
        yield return Msg("啥！？不是应该分我一半世界吗！？", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("我的领土只有这魔国阿卡迪亚，难道不够吗？", maouKao);
        yield return new WaitForSeconds(0.3f);
        yield return Msg("唔...这里有很多可爱的女孩子吧，那就...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        // The girl grows briefly to mark her interruption, and the scale tween at 96 shrinks her
        // back afterwards.
        yield return Seq(DOTween.Sequence().Append(girl.DOScale(new Vector3(0.85f, 0.85f, 1.0f), 0.2f)));
        yield return Msg("勇者与魔王之间是不可能进行啥py交易的吧！！对吧？！勇者！！", girlKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("啊，对，对！", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Seq(DOTween.Sequence().Append(girl.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.4f)));
        yield return new WaitForSeconds(0.4f);
        yield return Msg("这样的话就没办法了...就请你跨过我的尸体吧！！", maouKao);
        yield return new WaitForSeconds(0.3f);
        App.instance.PlaySE(App.instance.maouKoeSE);

        // Not awaited, so the swords fade in over one second while the following narration is
        // already on screen.
        DOTween.Sequence().Append(kens.DOFade(1.0f, 1.0f)).Play();
        yield return Msg("勇者与魔王开始交战了！", null, face: NewNovelScreenMgr.FaceType.None);
        yield return Msg("终于到了使用这些收集的圣剑的时候了！！将这些剑按照顺序拖到魔王身上使用吧！", null, face: NewNovelScreenMgr.FaceType.None);
    }

    // EventTriggerから呼び出される
    public void OnDropMaou()
    {
        // Wrapping DropMaou in Novel lets each valid drop play its dialogue and hit animation as a
        // scripted sequence.
        Novel(DropMaou());
    }

    IEnumerator DropMaou()
    {
        // If no sword is being dragged, or the dragged one is out of order, the coroutine ends at
        // once and the counter stays unchanged. For example, dropping sword 4 while the counter is
        // 3 does nothing.
        var lastKen = GetCrntDraggingLastKen();
        if (lastKen == null) yield break;
        if (nextNeedLastKenStageNumber != lastKen.stageNumber) yield break;

        // Ends the drag on the Draggable by passing null event data, before the sword object is
        // hidden for good.
        lastKen.GetComponent<Draggable>().OnEndDrag(null);
        lastKen.gameObject.SetActive(false);

        // The tenth sword skips the per-sword dialogue and runs the finale as a nested coroutine.
        if (nextNeedLastKenStageNumber == 10)
        {
            yield return StartCoroutine(MaouTaosu());
        }
        else
        { 
            string yuushaMsg = null;
            string maouMsg = null;
            // Picks both lines of dialogue by the counter. The default case throws, so only values
            // 1 through 9 can reach this switch without an exception.
            switch (nextNeedLastKenStageNumber)
            {
                case 1:
                    yuushaMsg = "这是从让我火大的武器店店主那拿到的剑！！";
                    maouMsg = "咕哦哦哦...是用威胁无罪的史莱姆们得到的硬币买的吧...我这收到了他们的被害申请...";
                    break;
                case 2:
                    yuushaMsg = "这是女骑士捡到的剑！！";
                    maouMsg = "捡到的...真是老套的剧情啊...";
                    break;
                case 3:
                    yuushaMsg = "这是救下女骑士后拿到的剑！！";
                    maouMsg = "咕哦哦哦...！！为什么这个女人会拿着这么多圣剑啊！！";
                    break;
                case 4:
                    yuushaMsg = "这是武器店的少年与防具店的少女的现充组合送我的剑！！";
                    maouMsg = "咕哦哦哦...！！现充是多么可怕啊...！";
                    break;
                case 5:
                    yuushaMsg = "这是从变态精灵那拿到的剑！";
                    maouMsg = "那家伙真是各种意义的牙白啊。";
                    break;
                case 6:
                    yuushaMsg = "这是在旅馆与魔族少女共度一晚后不知谁给的大宝剑！！";
                    maouMsg = "･･･";
                    break;
                case 7:
                    yuushaMsg = "这是让拉米亚变成人类的谢礼之剑！！";
                    maouMsg = "即使对魔族也心存善念吗...你成为了一个温柔的勇者啊...";
                    break;
                case 8:
                    yuushaMsg = "这是从湖之精灵那得到的剑！！";
                    maouMsg = "那家伙好几次都慌慌忙忙的来我的城里要我介绍男人给她，我可是怕了她了。";
                    break;
                case 9:
                    yuushaMsg = "这是打倒大蛇后从名叫小武的孩子那得到的剑！";
                    maouMsg = "大蛇啊...你仍旧没有寻找到爱的真谛啊...";
                    break;
                default:
                    throw new Exception();
            }

            yield return Msg(yuushaMsg, yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            // Shake strength grows with the sword number: sword 3 shakes with strength 30 and
            // sword 9 with 90, while the final blow uses 100. The 0.25 s interval lets the slash
            // begin before the shake.
            DOTween.Sequence().AppendInterval(0.25f).Append(maou.DOShakePosition(1.0f, nextNeedLastKenStageNumber * 10)).Play();
            App.instance.PlaySE(App.instance.lastKenSE);
            // Looked up by name on each hit, so the demon king object needs a child called "Slash"
            // with an Image.
            var slash = maou.transform.Find("Slash").GetComponent<Image>();
            slash.gameObject.SetActive(true);
            yield return Anim(slash, slashes, 0.03f);
            slash.gameObject.SetActive(false);
            yield return Msg(maouMsg, maouKao);

            // Advances only after both messages have played. After sword 9 the counter becomes 10,
            // so the next accepted drop is the finishing sword.
            nextNeedLastKenStageNumber++;
        }
    }

    /// <summary>
    /// Debug shortcut: hides every sword and goes straight to the finale, whatever the counter is.
    /// </summary>
    public void OnClickShouryaku()
    {
        foreach (var lastKen in lastKens)
        {
            lastKen.gameObject.SetActive(false);
        }
        Novel(MaouTaosu());
    }

    /// <summary>
    /// The finale. The finishing blow and defeat come first, then the white-flash memory scene and
    /// the girl's change into the princess, and finally the three-way choice that picks the ending.
    /// </summary>
    IEnumerator MaouTaosu()
    {
        skipBtn.SetActive(false);

        yield return Msg("最后是这把，从你这城里的老人那骗来的剑！！！", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.3f);

        // Not awaited, so the shake runs alongside the slash frame animation that follows.
        DOTween.Sequence().AppendInterval(0.2f).Append(maou.DOShakePosition(2.0f, 10 * 10)).Play();
        App.instance.PlaySE(App.instance.lastKen2SE);
        lastSlash.gameObject.SetActive(true);
        yield return Anim(lastSlash, lastSlashes, 0.06f);
        lastSlash.gameObject.SetActive(false);

        yield return new WaitForSeconds(2.0f);
        yield return Msg("咕哦哦哦...！！！！我一直深爱着你！！我的儿子！！！", maouKao);

        // Fades the demon king out over two seconds. Both the normal and true ends fade him back
        // in during the revival, and OnEnable restores him on replay.
        yield return Seq(DOTween.Sequence().Append(maou.GetComponent<Image>().DOFade(0, 2.0f)));
        yield return new WaitForSeconds(0.25f);
        yield return Msg("魔王倒下了", null, face: NewNovelScreenMgr.FaceType.None);
        yield return new WaitForSeconds(0.7f);

        App.instance.PlaySE(App.instance.chantSE);

        // Reuses the stage screen's alpha filter as a white overlay: it starts transparent, fades
        // to opaque over 2 s, holds 0.5 s for the narration and then fades back. It is deactivated
        // afterwards so it does not cover the scene.
        var filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
        filterImage.gameObject.SetActive(true);
        filterImage.color = new Color32(255, 255, 255, 0);
        var seq = DOTween.Sequence();
        seq.Append(filterImage.DOFade(1.0f, 2.0f));
        seq.AppendInterval(0.5f);
        yield return Seq(seq);
        yield return Msg("接着，勇者取回了失去的记忆。", null, face: NewNovelScreenMgr.FaceType.None);
        yield return Msg("这份失去的记忆告诉勇者，自己本身就是魔族，也就是刚刚被他亲手打倒的魔王的儿子。", null, face: NewNovelScreenMgr.FaceType.None);

        seq = DOTween.Sequence();
        seq.Append(filterImage.DOFade(0.0f, 2.0f));
        yield return Seq(seq);
        filterImage.gameObject.SetActive(false);

        yield return Msg("哎...？这个记忆是什么...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("勇者啊，真是辛苦你了，这下你的任务完成了。", girlKao);
        yield return Msg("啊？喂，女骑士，你这是什么意思。", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("你已经取回了记忆还不懂吗？你就是这魔王的儿子凯因。", girlKao);
        yield return Msg("我的国家在你小的时候就把你从这诱拐走消除了记忆，并把你培育成了打倒这个魔王的勇者", girlKao);
        yield return Msg("然后，我，就是被国王选中成为了监视你的人...", girlKao);

        // Moves the girl to the local origin before the reveal.
        yield return Seq(DOTween.Sequence().Append(girl.DOLocalMove(new Vector3(0, 0, 0), 1.0f)));
        yield return new WaitForSeconds(0.1f);

        App.instance.PlaySE(App.instance.kigaeSE);

        // Turns her edge-on (90° about Y), swaps in the princess sprite and its native size while
        // she is edge-on, then finishes the turn to 360°. The swap therefore happens while she is
        // turned sideways.
        yield return Seq(DOTween.Sequence()
                         .Append(girl.DORotate(Vector3.up * 90.0f, 0.2f))
                         .AppendCallback(() => {
                                 girl.GetComponent<Image>().sprite = himeSprite;
                                 girl.GetComponent<Image>().SetNativeSize();
                                 girl.localScale = new Vector3(0.52f, 0.52f, 1.0f);
                         })
                         .Append(girl.DORotate(Vector3.up * 360.0f, 0.2f)));
        yield return new WaitForSeconds(0.2f);

        yield return Msg("公，公主殿下！？", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.1f);
        yield return Msg("勇者啊，你是多么愚蠢的男人啊...", himeKao);
        yield return Msg("你就这样轻易被蒙在鼓里，亲手杀死了自己的父亲...", himeKao);
        yield return new WaitForSeconds(0.1f);

        yield return Msg("等一下...这种事情很奇怪吧...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("为什么魔王到最后都不肯不告诉我我就是他的亲生儿子啊...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.1f);

        yield return Msg("那个是我亲手对你下的诅咒哦", himeKao);
        yield return Msg("如果你在杀死魔王前知道了自己的真实身份，就会立刻毙命的诅咒哦...", himeKao);
        yield return Msg("正是因为这样，那边的魔王才硬要你去找剑打倒他啊...", himeKao);
        yield return new WaitForSeconds(0.2f);

        yield return Msg("嘻嘻嘻，父爱真是伟大呢，甚至不惜牺牲自己的性命也让你活下来。", himeKao);
        yield return Msg("要不是因为这个，魔王——这个身为帝国最强魔法使的我都完全赶不上的实力者", himeKao);
        yield return Msg("怎可能会被你一个人就打倒呢！", himeKao);

        yield return Msg("什么...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("但是，勇者你先不要担心，如果我真想加害于你的话，以你这种程度的早就被我干掉了。", himeKao);
        yield return Msg("毕竟你与那把魔剑还有利用价值。", himeKao);
        yield return Msg("要问为什么的话，有了这把寄宿着魔王强大力量的魔剑", himeKao);
        yield return Msg("我支配帝国和这魔国阿卡迪亚又可以添加重要的战力了。", himeKao);
        yield return Msg("如果你在此处向我宣誓你的忠诚，成为我的丈夫兼保镖的话，我就饶你一命。", himeKao);

        yield return Msg("･･･", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("对你来说这交易不坏吧...", himeKao);
        yield return Msg("毕竟，你在童年时期就恋慕着我，踏上了拼上性命也要打倒魔王的旅程呢...", himeKao);
        yield return Msg("来吧，回答“yes”吧，好不好啊？勇者！！", himeKao, NewNovelScreenMgr.FaceType.Right, false);

        // Index 0 is the duel and index 1 is fleeing. Index 2 exists only when "AllEnd" equals 1;
        // the default of -1 covers a key that was never written.
        var options = new List<string>();
        options.AddRange(new[] {"与公主决斗", "逃跑"});
        if (PlayerPrefs.GetInt("AllEnd", -1) == 1)
        {
            options.Add("从了公主");
        }
        yield return Options(options.ToArray());
        HideMsgPanel();
        // Index 2 can only be chosen when that third option was added, so Sitagau runs only after
        // the new opening has been unlocked.
        if (selectedOptionIndex == 2)
        {
            // 從了公主
            yield return Sitagau();
        }
        else if (selectedOptionIndex == 1)
        {
            // BAD ENDに分岐（逃げる
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.HIKIKOMORI, GameOverNigeru());
        }
        else
        {
            // NORMAL ENDに分岐（公主と開戦する.
            yield return Msg("即便是公主殿下你，我也不会就此屈服的...因为我已经知道真相了！！！", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            yield return Msg("那真是太可惜了，勇者...你不得不被我亲手干掉了......", himeKao);
            // Shakes this stage's own RectTransform, so the whole screen jolts rather than one
            // character.
            DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1.0f, 30.0f)).Play();
            yield return Msg("唔噢噢噢噢！！吃我这招！！", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            yield return new WaitForSeconds(0.2f);
            App.instance.PlaySE(App.instance.manukeSE);
            yield return Msg("啊，等会我魔法还没读完条——", himeKao);
            yield return new WaitForSeconds(0.3f);
            // Replays the same finishing-blow shake, sound and frames used against the demon king,
            // this time aimed at the princess.
            DOTween.Sequence().AppendInterval(0.2f).Append(maou.DOShakePosition(2.0f, 10 * 10)).Play();
            App.instance.PlaySE(App.instance.lastKen2SE);
            lastSlash.gameObject.SetActive(true);
            yield return Anim(lastSlash, lastSlashes, 0.06f);
            lastSlash.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);
            yield return Msg("可恶！勇者你给我等着瞧！我会一直来这收拾你的，直到你说“yes”为止！", himeKao);
            // The princess slides to local x -624 to leave, before the narration says she fled.
            yield return Seq(DOTween.Sequence().Append(girl.DOLocalMoveX(-624, 1.0f)));
            yield return new WaitForSeconds(0.1f);
            yield return Msg("公主殿下逃跑了", null, face: NewNovelScreenMgr.FaceType.None);
            yield return new WaitForSeconds(0.5f);

            // The revival fade-in is not awaited, so it runs alongside the fukkatu frame
            // animation.
            DOTween.Sequence().Append(maou.GetComponent<Image>().DOFade(1, 2.0f)).Play();
            App.instance.PlaySE(App.instance.kaifukuSE);
            fukkatu.gameObject.SetActive(true);
            yield return Anim(fukkatu, fukkatuSprites, 0.06f);
            fukkatu.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.3f);
            yield return Msg("...勇者，做的很好。", maouKao);
            yield return Msg("魔王！？为什么你又复活了？", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            yield return Msg("这个，我也不知道是为什么...", maouKao);
            yield return Msg("按理说你取回了记忆的话，我确实是死透了才对...", maouKao);
            yield return Msg("要是想复活我的话，得需要有着特别高水准的魔法使啊...", maouKao);
            yield return new WaitForSeconds(0.3f);
            yield return Msg("算啦不想了，能再次这样看到你的脸，我就已经很高兴了。", maouKao);
            yield return new WaitForSeconds(0.3f);
            yield return Msg("魔王，哦不，父王...接下来我该怎么做才好...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            yield return Msg("要怎么做不是已经很明显了吗", maouKao);
            yield return Msg("你是我的儿子...自然要成为治理这个魔国的新王。", maouKao);
            yield return Msg("你的工作可是堆积了不少哦。", maouKao);
            yield return Msg("特别是最近那个公主的帝国军队，为了进攻魔国，可是正日益操练迅速准备着呢。", maouKao);
            yield return Msg("受此影响，你也看到了吧？那失去双亲成为了孤儿的魔族的孩子。", maouKao);
            yield return Msg("怎么会这样...帝国居然做出了这样的事情？", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            yield return Msg("不过你安心吧。只要有我在，人类一个也别想侵略到这来！", maouKao);
            yield return Msg("而且，只要身为勇者的你把力量借给我们的话，能以一挡百呢。", maouKao);
            yield return Msg("如果我真的可以的话，我很愿意赴汤蹈火！", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
            yield return new WaitForSeconds(0.3f);
            yield return Seq(DOTween.Sequence().JumpTwice(maou));
            yield return Msg("那么，今天就先办一场庆祝你回来的晚宴吧！", maouKao);
            yield return new WaitForSeconds(0.5f);

            // Prepares the ending overlay while it is fully transparent. The logo, illustration
            // and label start invisible, and the top button starts at x 540 off to the side so the
            // closing sequence can slide it in.
            stageScreenMgr.hideInNovel.SetActive(false);
            ending.gameObject.SetActive(true);
            ending.alpha = 0.0f;
            endingIllust.alpha = 0.0f;
            var titleLogo = ending.transform.Find("TitleLogo").GetComponent<Text>();
            titleLogo.SetAlpha(0.0f);
            var topBtn = ending.transform.Find("TopBtn").GetComponent<RectTransform>();
            // Keeps the current y and only moves x, so the slide-in at the end starts from the
            // same point on every play.
            topBtn.anchoredPosition = new Vector2(540, topBtn.anchoredPosition.y);
            var endLabel = ending.transform.Find("EndLabel").GetComponent<Text>();
            endLabel.text = "NORMAL END";
            endLabel.color = new Color32(0x00, 0xFF, 0xFF, 0xFF); // cyan
            endLabel.SetAlpha(0.0f);
            var shareBtn = ending.transform.Find("ShareBtn").GetComponent<RectTransform>();
            shareBtn.anchoredPosition = new Vector2(70, shareBtn.anchoredPosition.y);
            endingIllust.GetComponent<Image>().sprite = normalEndImage;
            endingIllust.GetComponent<Image>().SetNativeSize();
            // In this branch the overlay fades in and the three narration lines play before the
            // logo and illustration appear; the true end chains all of them with no narration in
            // between.
            yield return Seq(DOTween.Sequence().Append(ending.DOFade(1.0f, 4.0f)));
            yield return Msg("在这之后，没有任何人见到过理应逃回帝国的公主。", null, face: NewNovelScreenMgr.FaceType.None);
            yield return Msg("据说勇者则成为了魔国阿卡迪亚的新王，并带领军队与帝国交战了。", null, face: NewNovelScreenMgr.FaceType.None);
            yield return Msg("欲知后事如何，且听下回分解。", null, face: NewNovelScreenMgr.FaceType.None);
            yield return Seq(DOTween.Sequence()
                             .Append(titleLogo.DOFade(1.0f, 2.0f))
                             .Append(endingIllust.DOFade(1.0f, 2.0f))
                             .AppendInterval(0.5f)
                             .Append(endLabel.DOFade(1.0f, 2.0f))
                             .AppendInterval(0.5f)
                             .Append(topBtn.DOLocalMoveX(0, 1.0f).SetEase(Ease.OutBack))
                             .Join(shareBtn.DOLocalMoveX(-140, 1.0f).SetRelative()));
            // Records stage 12 as cleared only when the saved progress is below it, so a higher
            // stored value is never lowered.
            if (App.clearedStageNumber < 12)
            {
                App.instance.SaveClearedStage(12);
            }

            App.instance.SaveEnd(Ends.EndType.NORMAL, isFirstTime: true);

            // NEW OP開放処理
            if (PlayerPrefs.GetInt("AllEnd", -1) != 1)
            {
                if (App.instance.ends.AllowNewOp())
                {
                    // NEW OP開放演出
                    stageScreenMgr.newOpPanelRoot.SetActive(true);
                    NewNovelScreenMgr.instance.gameObject.SetActive(false);
                    PlayerPrefs.SetInt("AllEnd", 1);
                    PlayerPrefs.Save();
                    App.instance.PlaySE(App.instance.itemGetSE);
                    // Holds the coroutine until the new-opening panel is clicked; the novel screen
                    // stays hidden while it waits and is re-enabled afterwards.
                    yield return new WaitUntil(() => stageScreenMgr.clickNewOpPanel);
                    NewNovelScreenMgr.instance.gameObject.SetActive(true);
                }
                else
                {
                    // When the unlock conditions are not met yet, the player gets the info panel
                    // instead, and it stays up until OnClickInfoPanel.
                    App.instance.PlaySE(App.instance.itemGetSE);
                    infoPanelRoot.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Plays the confirm sound and hides the info panel opened after the normal end.
    /// </summary>
    public void OnClickInfoPanel()
    {
        App.instance.PlaySE(App.instance.posiBtnSE);
        infoPanelRoot.SetActive(false);
    }

    /// <summary>
    /// True-end branch. Unlike the normal end it neither updates the cleared stage nor touches
    /// "AllEnd"; it saves only the TRUE end.
    /// </summary>
    IEnumerator Sitagau()
    {
        yield return Msg("我懂了...公主，我答应你。", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("那真是太可惜了，勇者...你不得不被我亲手干掉了......", himeKao);
        yield return new WaitForSeconds(0.7f);
        App.instance.PlaySE(App.instance.manukeSE);
        yield return Msg("哎？！你刚才是不是从了我了？", himeKao);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("嗯，从了。", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.1f);
        yield return Seq(DOTween.Sequence().JumpTwice(girl));
        yield return Msg("这样啊！我好高兴！！勇者啊！！只要有你就能以一挡百了！", himeKao);
        yield return new WaitForSeconds(0.3f);
        // The hug grows her from 0.52 to 0.62 and moves her 55 units down; the tween at 439
        // reverses both, so she ends where she started.
        yield return Seq(DOTween.Sequence().Append(girl.DOScale(new Vector3(0.62f, 0.62f, 1.0f), 1.0f)).Join(girl.DOLocalMoveY(-55, 1.0f).SetRelative()));
        yield return Msg("公主紧紧抱住了勇者", null, face: NewNovelScreenMgr.FaceType.None);
        yield return new WaitForSeconds(0.4f);
        yield return Msg("额...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.3f);
        yield return Seq(DOTween.Sequence().Append(girl.DOScale(new Vector3(0.52f, 0.52f, 1.0f), 1.0f)).Join(girl.DOLocalMoveY(55, 1.0f).SetRelative()));
        yield return Msg("怎么了，为何露出这么纠结的表情。", himeKao);
        yield return new WaitForSeconds(0.3f);
        yield return Msg("因为魔王，不，我的父亲他...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("魔王不在了你不开心吗...？", himeKao);
        yield return Msg("那是必然的，毕竟他是我这世上唯一的父亲。", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("勇者真是善良啊。没办法啦，我来让魔王复活吧。", himeKao);
        // Moves the princess to local x 245, out of the way of the demon king before the revival.
        yield return Seq(DOTween.Sequence().Append(girl.DOLocalMoveX(245, 1.0f)));

        DOTween.Sequence().Append(maou.GetComponent<Image>().DOFade(1, 2.0f)).Play();
        App.instance.PlaySE(App.instance.kaifukuSE);
        fukkatu.gameObject.SetActive(true);
        yield return Anim(fukkatu, fukkatuSprites, 0.06f);
        fukkatu.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.3f);
        yield return Msg("公主将魔王复活了", null, face: NewNovelScreenMgr.FaceType.None);
        yield return Seq(DOTween.Sequence().JumpTwice(maou));
        yield return Msg("唔哦——！！睡得真香。", maouKao);
        yield return Msg("不不，你那是死后的安详。", himeKao);
        yield return Msg("是这样吗？反正复活了就没事了。", maouKao);
        yield return Msg("不过你也真是厉害啊，居然能使出能让我复活这种等级的重生魔法。", maouKao);
        yield return Msg("哼，即便是被魔王夸奖了我也一点都不会高兴哦。", himeKao);
        yield return new WaitForSeconds(0.2f);
        yield return Msg("话说回来，我的儿子，你真是看上了个性格很棒的女人呢，接下来你可要辛苦了。", maouKao);
        yield return Msg("啊？这是什么意思？", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("当然是说我与你结婚后这个魔国就已经属于我被我收了的意思啦！", himeKao);
        // Screen shake for the princess's claim over the kingdom, played alongside the next
        // message rather than awaited.
        DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1.0f, 30.0f)).Play();
        yield return Msg("不不不，这难道不微妙吗？公主，你可是人类啊...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("哼，人类也好魔族也罢有什么区别吗！再说帝国现在可是想做不利于魔族的事情哦。", himeKao);
        yield return Msg("但是，只要我，勇者还有魔王联手的话，就能打倒帝国，让这个世界重返和平了！", himeKao);
        yield return Msg("因此我才特地把你培养成勇者，与魔王协力让你踏上了寻找圣剑的旅程啊！", himeKao);
        yield return Msg("啊！？这么说魔王与公主都是黑幕咯！？", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("对啊，所以我原本也是要在魔王死后使他复活的。", himeKao);
        yield return new WaitForSeconds(0.3f);
        yield return Msg("...是，是这样的啊。", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("为什么你流了这么多冷汗？", himeKao);
        yield return Msg("感觉...最后变成了十分出乎意料的结果呢...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return Msg("这不也挺好的嘛，你看现在你与我就在一起啦...这肯定是因为爱的力量！", himeKao);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("公主殿下...", yuushaKao, face: NewNovelScreenMgr.FaceType.Left);
        yield return new WaitForSeconds(0.5f);
        yield return Seq(DOTween.Sequence().JumpTwice(maou));
        yield return Msg("来，到了庆祝我的儿子带回新娘的时候了！！现在举办盛大的宴会吧！！", maouKao);

        stageScreenMgr.hideInNovel.SetActive(false);
        ending.gameObject.SetActive(true);
        ending.alpha = 0.0f;
        endingIllust.alpha = 0.0f;
        var titleLogo = ending.transform.Find("TitleLogo").GetComponent<Text>();
        titleLogo.SetAlpha(0.0f);
        var topBtn = ending.transform.Find("TopBtn").GetComponent<RectTransform>();
        topBtn.anchoredPosition = new Vector2(540, topBtn.anchoredPosition.y);
        var endLabel = ending.transform.Find("EndLabel").GetComponent<Text>();
        endLabel.text = "TRUE END";
        endLabel.color = new Color32(0xF1, 0xFF, 0x00, 0xFF); // yellow
        endLabel.SetAlpha(0.0f);
        var shareBtn = ending.transform.Find("ShareBtn").GetComponent<RectTransform>();
        shareBtn.anchoredPosition = new Vector2(70, shareBtn.anchoredPosition.y);
        endingIllust.GetComponent<Image>().sprite = trueEndImage;
        endingIllust.GetComponent<Image>().SetNativeSize();
        // One chained sequence: overlay fade, logo, illustration, end label, then the top button
        // slides in with an overshoot while the share button moves 140 units left at the same
        // time.
        yield return Seq(DOTween.Sequence()
                         .Append(ending.DOFade(1.0f, 4.0f))
                         .Append(titleLogo.DOFade(1.0f, 2.0f))
                         .Append(endingIllust.DOFade(1.0f, 2.0f))
                         .AppendInterval(0.5f)
                         .Append(endLabel.DOFade(1.0f, 2.0f))
                         .AppendInterval(0.5f)
                         .Append(topBtn.DOLocalMoveX(0, 1.0f).SetEase(Ease.OutBack))
                         .Join(shareBtn.DOLocalMoveX(-140, 1.0f).SetRelative()));
        App.instance.SaveEnd(Ends.EndType.TRUE, isFirstTime: true);
    }

    /// <summary>
    /// Narration for the flee ending, run by BlackoutGameOver as its game-over text.
    /// </summary>
    private IEnumerator GameOverNigeru()
    {
        yield return Msg("勇者拼命从眼前的现实逃离，然后就一直窝在家中不肯出门了。", null, face: NewNovelScreenMgr.FaceType.None);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("公主则在这之后，支配了魔国并于帝国交战了，但是这失败的世界还是没有发生改变，仍旧到处战争不断。", null, face: NewNovelScreenMgr.FaceType.None);
        yield return Msg("而至于公主当时那般温柔的目的究竟是什么...勇者永远也不会知道了。", null, face: NewNovelScreenMgr.FaceType.None);
    }

    /// <summary>
    /// Returns the first sword in lastKens that reports isDragging, or null if none does.
    /// </summary>
    LastKen GetCrntDraggingLastKen()
    {
        foreach (var lastKen in lastKens)
        {
            if (lastKen.isDragging)
            {
                return lastKen;
            }
        }
        return null;
    }

}
