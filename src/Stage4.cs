/*
 * Runs the stage's point-and-click dialogue and the battle at its end. OnEnable resets the flags,
 * visibility, alpha and scale of every scene object, so each enable starts the stage fresh. Each
 * click handler hands a dialogue coroutine to Novel. ClickSword and ClickHelm each grant one item
 * and set a flag, and KenAndTateCheck reveals the third-view objects once both flags are set.
 * After that, OnView(2) starts KoyakkuToujou. Its option branches end in GoToEnd or
 * BlackoutGameOver, except the winning path, which sets koyakkuTaoshita so the encounter does not
 * start again.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage4 : Stage
{
    public ItemDef tateDef;
    public ItemDef kenDef;
    public GameObject seiken;
    public Image kishidan;
    public GameObject koyakku;
    public GameObject view3Bukiya;
    public GameObject view3Bouguya;
    public GameObject view3Sword;
    public GameObject view3Helm;
    public GameObject bukiya;
    public GameObject bouguya;
    public GameObject sword;
    public GameObject helm;

    /// <summary>
    /// Progress flags: the two item grants, the reveal done by KenAndTateCheck, and the win.
    /// OnEnable clears them all.
    /// </summary>
    bool tateMoratta;
    bool kenMoratta;
    bool koyakkuSyutsugen;
    bool koyakkuTaoshita;

    /// <summary>
    /// Stays null until the first OnEnable records koyakku's scale. Later enables restore it,
    /// because the battle tweens change koyakku's scale.
    /// </summary>
    float? originalKoyakkuScale;

    public Sprite yuushaKao;
    public Sprite bukiyaKao;
    public Sprite swordKao;
    public Sprite bouguyaKao;
    public Sprite helmKao;
    public Sprite koyakkuKao;
    public Sprite kishidanKao;

    /// <summary>
    /// Frames that Anim plays on koyakku's "Slash" child image, 0.02 seconds apart.
    /// </summary>
    public Sprite[] slashes;

    private void OnEnable()
    {
        tateMoratta = false;
        kenMoratta = false;
        koyakkuTaoshita = false;
        koyakkuSyutsugen = false;
        // kishidan is hidden and set to alpha 0 so that its fade in ClickHelm starts from
        // transparent.
        kishidan.gameObject.SetActive(false);
        kishidan.SetAlpha(0f);
        seiken.SetActive(false);
        koyakku.SetActive(false);
        view3Bukiya.SetActive(false);
        view3Bouguya.SetActive(false);
        view3Sword.SetActive(false);
        view3Helm.SetActive(false);
        bukiya.SetActive(true);
        bouguya.SetActive(true);
        sword.SetActive(true);
        helm.SetActive(true);
        // Only the x scale is stored, and it is written back to both x and y with z fixed at 1. An
        // x scale of 1 at first enable comes back as (1, 1, 1).
        if (!originalKoyakkuScale.HasValue)
        {
            originalKoyakkuScale = koyakku.GetComponent<RectTransform>().localScale.x;
        }
        else
        {
            koyakku.GetComponent<RectTransform>().localScale = new Vector3(originalKoyakkuScale.Value, originalKoyakkuScale.Value, 1);
        }
        // The winning path fades koyakku to alpha 0 and seiken to alpha 1, so both alphas are put
        // back here.
        koyakku.GetComponent<Image>().SetAlpha(1f);
        seiken.SetActive(false);
        seiken.GetComponent<Image>().SetAlpha(0f);
    }

    IEnumerator ClickBukiya()
    {
        yield return Msg("话说最近我的儿子热衷于做盾牌，你对这怎么看？",
            bukiyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Options(new string[] {
        "夸奖",
        "谩骂",
        "沉默"
    });
        // Each option ends in one branch. An index outside 0 to 2 would end the dialogue with no
        // reply.
        if (selectedOptionIndex == 0)
        {
            yield return Msg("这盾做的不错啊。", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            // The shop owner's hop plays to the end before the sound effect and the reply.
            yield return Seq(SequenceEx.JumpTwice(DOTween.Sequence(), bukiya.GetComponent<RectTransform>()));
            App.instance.PlaySE(App.instance.manukeSE);
            yield return Msg("啥你说盾做的不错？我儿子可是要成为厉害的武器店老板的！" +
                 "一直做盾成何体统！", bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
        }
        else if (selectedOptionIndex == 1)
        {
            yield return Msg("做的真差劲啊。", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return Seq(SequenceEx.JumpTwice(DOTween.Sequence(), bukiya.GetComponent<RectTransform>()));
            App.instance.PlaySE(App.instance.manukeSE);
            yield return Msg("别开玩笑了！这是我家孩子做的！肯定是最棒的！",
                bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
        }
        else if (selectedOptionIndex == 2)
        {
            yield return Msg("・・・", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return Msg("真是沉默的人啊，看样子一定不受女孩子欢迎。", bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
        }
    }

    public void OnClickBukiya()
    {
        Novel(ClickBukiya());
    }

    IEnumerator ClickSword()
    {
        // Once the shield has been received, this click does nothing, so tateDef cannot be granted
        // twice.
        if (tateMoratta) yield break;
        yield return Msg("我与防具店的赫姆酱为了让双方父母认同我们，一起做了装备。", 
            swordKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("真想有一天做出让勇者大人使着舒心的装备啊。如果可以的话你能收下我做的盾牌吗？", 
            swordKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("啊啊，一定有一天能用你做的装备打倒魔王的。", 
            yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
        yield return GetItem(tateDef);
        // The flag is set only after GetItem finishes, and the check then sees the updated state.
        tateMoratta = true;
        KenAndTateCheck();
    }

    public void OnClickSword()
    {
        Novel(ClickSword());
    }

    IEnumerator ClickBouguya()
    {
        yield return Msg("话说最近我亲爱的女儿赫姆受隔壁武器店小子索德的影响开始做剑了...", 
            bouguyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("这可不是开玩笑的小事啊，你也这么觉得吧？", bouguyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Options(new string[] {
            "夸奖",
            "谩骂",
            "沉默"
        });
        if (selectedOptionIndex == 0)
        {
            yield return Msg("这不是把很棒的剑吗。",
                yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return Seq(SequenceEx.JumpTwice(DOTween.Sequence(), bouguya.GetComponent<RectTransform>()));
            App.instance.PlaySE(App.instance.manukeSE);
            yield return Msg("啥你说这剑很棒！我女儿可是要成为厉害的防具店老板的！" +
                 "一直做剑成何体统！", 
                 bouguyaKao, NewNovelScreenMgr.FaceType.Right, true);
        }
        else if (selectedOptionIndex == 1)
        {
            yield return Msg("做的真差劲啊。", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return Seq(SequenceEx.JumpTwice(DOTween.Sequence(), bouguya.GetComponent<RectTransform>()));
            App.instance.PlaySE(App.instance.manukeSE);
            yield return Msg("别开玩笑了，别小瞧我家女儿的可爱程度！",
                 bouguyaKao, NewNovelScreenMgr.FaceType.Right, true);
        }
        else if (selectedOptionIndex == 2)
        {
            yield return Msg("・・・", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return Msg("原来如此...看来你是个值得信任的人呢。你这眼神，" +
                "肯定也是因我女儿的可爱所以一见钟情了吧？",
                 bouguyaKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("但即使你是勇者我也不会把女儿嫁给你的。" +
                 "但如果能让她和武器店的小子分手的话，我倒是可以考虑一下。",
                 bouguyaKao, NewNovelScreenMgr.FaceType.Right, true);
        }
    }

    public void OnClickBouguya()
    {
        Novel(ClickBouguya());
    }

    IEnumerator GameOverWakarero()
    {
        yield return Msg("赫姆愤怒的跑出了城。", null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("随后那里潜伏的魔王的刺客手下伤到了可怜的她。", null, NewNovelScreenMgr.FaceType.None, true);
    }

    IEnumerator GameOverRorikon()
    {
        yield return Msg("勇者被误会成萝莉控，结果遗臭万年，丧失了人们的信赖。", null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("最终，他真的成为了萝莉控报复社会。", null, NewNovelScreenMgr.FaceType.None, true);
    }

    IEnumerator ClickHelm()
    {
        // Once the sword has been received, the helm dialogue no longer runs.
        if (kenMoratta) yield break;
        yield return Msg("勇者大人，难不成是来看我做的剑的？", helmKao, NewNovelScreenMgr.FaceType.Right);
        yield return Options(new string[] {
            "你和索德分手吧",
            "不考虑和我交往吗",
            "是的，这把剑不错。\r\n总有一天你们会被父亲认同的。"
        });
        // The message panel is hidden before any branch runs, so the fades and game overs start
        // without it.
        HideMsgPanel();
        if (selectedOptionIndex == 0)
        {
            // Option 0 ends the stage at once, with GameOverWakarero as the narration.
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.WAKARERO, GameOverWakarero());
        }
        else if (selectedOptionIndex == 1)
        {
            // The object is activated before the fade. Its alpha was set to 0 in OnEnable, so it
            // fades from 0 to 1 over one second.
            kishidan.gameObject.SetActive(true);
            yield return Seq(DOTween.Sequence().Append(kishidan.DOFade(1f, 1f)));
            yield return Msg("你这家伙在做什么！你这死萝莉控！", kishidanKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("不，不是这样的！我本身并不想说这个。", 
                yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.ROLICON, GameOverRorikon());
        }
        else if (selectedOptionIndex == 2)
        {
            yield return Msg("非常感谢你，勇者大人！如果可以的话就收下这把剑吧！！", helmKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return GetItem(kenDef);
            kenMoratta = true;
            KenAndTateCheck();
        }
    }

    void KenAndTateCheck()
    {
        // Both items are required, in either order. If the sword is clicked first, this returns
        // early; when the helm later grants kenDef, the check passes and the reveal runs.
        if (!kenMoratta || !tateMoratta) return;
        seiken.SetActive(true);
        koyakku.SetActive(true);
        view3Bukiya.SetActive(true);
        view3Bouguya.SetActive(true);
        view3Sword.SetActive(true);
        view3Helm.SetActive(true);
        // This flag lets OnView(2) start the encounter.
        koyakkuSyutsugen = true;
    }

    public void OnClickHelm()
    {
        Novel(ClickHelm());
    }

    IEnumerator KoyakkuToujou()
    {
        // Only these four first-view objects are hidden. The view3 copies turned on by
        // KenAndTateCheck stay visible during the battle.
        bukiya.SetActive(false);
        bouguya.SetActive(false);
        sword.SetActive(false);
        helm.SetActive(false);
        App.instance.PlayBGM(App.instance.sentouBGM);
        RectTransform koyakkuT = koyakku.GetComponent<RectTransform>();
        yield return new WaitForSeconds(.1f);
        var seq = SequenceEx.JumpTwice(DOTween.Sequence(), koyakkuT);
        yield return Seq(seq);
        yield return Msg("嘿嘿嘿！！总算让我找到你了！！勇者！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("魔王城临近村会的会长——格雅库大人我，就要带着勇者你的脑袋去和魔王请功咯！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return new WaitForSeconds(0.1f);
        yield return Msg("怎么办啊...就算是勇者大人，一个装备也没有的情况下根本不可能战胜那个怪物啊！", helmKao, NewNovelScreenMgr.FaceType.Left, true);
        yield return Msg("爸爸快点拿装备过来啊！！", helmKao, NewNovelScreenMgr.FaceType.Left, true);
        yield return Msg("但是...我绝对不想把我的防具和混蛋武器店老板的剑放在一块。", bouguyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("我也是这样想的，很抱歉。", bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("现在是说这种话的时候吗！！", swordKao, NewNovelScreenMgr.FaceType.Left, true);
        seq = SequenceEx.JumpTwice(DOTween.Sequence(), koyakkuT);
        yield return Seq(seq);
        yield return Msg("接下来就到你遭报应的时候啦！！！勇者！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
        // ScaleXY with +0.05 runs here before the attack. The shield-block branch later runs it
        // with -0.05.
        seq = SequenceEx.ScaleXY(DOTween.Sequence(), koyakkuT, 0.05f);
        yield return Seq(seq);
        yield return Msg("怪物攻过来了！！", null, NewNovelScreenMgr.FaceType.None, false);
        yield return Options(new string[] { "用索德的盾防御", "用赫姆的剑防御" });
        HideMsgPanel();
        // Option 0 shakes this stage's own RectTransform: one second, strength 30, vibrato 10,
        // randomness 90, no snapping, fading out. It then goes straight to the SWORD_TATE end.
        if (selectedOptionIndex == 0)
        {
            App.instance.PlaySE(App.instance.naguruSE);
            seq = DOTween.Sequence();
            seq.Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true));
            yield return Seq(seq);
            yield return Msg("果真这个盾还是不行啊...", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return stageScreenMgr.GoToEnd(Ends.EndType.SWORD_TATE, true);
        }
        else if (selectedOptionIndex == 1)
        {
            seq = SequenceEx.ScaleXY(DOTween.Sequence(), koyakkuT, -0.05f);
            yield return Seq(seq);
            App.instance.PlaySE(App.instance.kengaOretatokiSE);
            // The shared alpha filter is forced to white at alpha 0. It fades in over 0.25 s,
            // holds for 0.5 s and fades out over 1 s, 1.75 s in all, and is then deactivated so it
            // does not stay over the stage.
            Image filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
            filterImage.gameObject.SetActive(true);
            filterImage.color = new Color32(255, 255, 255, 0);
            seq = DOTween.Sequence();
            seq.Append(filterImage.DOFade(1f, 0.25f));
            seq.AppendInterval(0.5f);
            seq.Append(filterImage.DOFade(0f, 1f));
            yield return Seq(seq);
            filterImage.gameObject.SetActive(false);
            yield return Msg("哦，防御成功了。", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
            yield return Msg("什，什么！！！这把剑居然这么结实！？", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return Msg("简直就像是结合了防具屋技术的精髓制作的【盾剑】一般！？", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
            yield return new WaitForSeconds(.25f);
            yield return Msg("来吧，接下来是我攻击的回合！", yuushaKao, NewNovelScreenMgr.FaceType.Left);
            yield return Options(new string[] { "用赫姆的剑攻击", "用索德的盾攻击" });
            HideMsgPanel();
            // Choosing the sword again leads to the HELM_KEN end. Only option 1 leads to the win.
            if (selectedOptionIndex == 0)
            {
                yield return new WaitForSeconds(.2f);
                App.instance.PlaySE(App.instance.kendeKiruSE);
                // The slash image is a child named "Slash" under koyakku. It is active only while
                // Anim plays.
                Image slash = koyakku.transform.Find("Slash").GetComponent<Image>();
                slash.gameObject.SetActive(true);
                yield return Anim(slash, slashes, .02f);
                slash.gameObject.SetActive(false);
                yield return new WaitForSeconds(.5f);
                yield return Msg("你这把剑的攻击力是什么鬼啊！锋利度是0吧！！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
                yield return stageScreenMgr.GoToEnd(Ends.EndType.HELM_KEN, true);
            }
            else if (selectedOptionIndex == 1)
            {
                yield return Msg("吃我这招吧！", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
                yield return new WaitForSeconds(.3f);
                App.instance.PlaySE(App.instance.kendeKiruSE);
                Image slash = koyakku.transform.Find("Slash").GetComponent<Image>();
                slash.gameObject.SetActive(true);
                yield return Anim(slash, slashes, .02f);
                slash.gameObject.SetActive(false);
                seq = DOTween.Sequence();
                // A relative punch of 0.05 on x and y, lasting 0.5 s with vibrato 10 and
                // elasticity 1.
                seq.Append(koyakkuT.DOPunchScale(new Vector3(0.05f, 0.05f, 0), 0.5f, 10, 1).SetRelative(true));
                yield return Seq(seq);
                yield return Msg("呜哇——！！明明是盾牌却这么锋利！拿着的时候难道不危险吗！", koyakkuKao, NewNovelScreenMgr.FaceType.Right, true);
                Image koyakkuImage = koyakku.GetComponent<Image>();
                // seiken is activated before the tween. The Join makes koyakku's fade-out and
                // seiken's fade-in run together over the same second.
                seiken.gameObject.SetActive(true);
                yield return Seq(DOTween.Sequence().Append(koyakkuImage.DOFade(0f, 1f)).Join(seiken.GetComponent<Image>().DOFade(1f, 1f)));
                koyakku.gameObject.SetActive(false);
                App.instance.StopBGM();
                App.instance.PlaySE(App.instance.taositaSE);
                yield return Msg("格雅库被打败了！", null, NewNovelScreenMgr.FaceType.None, true);
                yield return new WaitForSeconds(.6f);
                App.instance.PlayBGM(App.instance.kaiketuBGM);
                yield return new WaitForSeconds(.5f);
                yield return Msg("勇者大人，真的很感谢您！！", swordKao, NewNovelScreenMgr.FaceType.Right, true);
                yield return Msg("看到勇者大人战斗的样子，" +
                    "我的爸爸和赫姆的爸爸，想法似乎改变了呢。",
                    swordKao, NewNovelScreenMgr.FaceType.Right, true);
                yield return Msg("今后两家店就能合二为一啦，客人们也会方便很多呢。" +
                    "勇者大人也要再来光临哦！",
                    helmKao, NewNovelScreenMgr.FaceType.Right, true);
                yield return new WaitForSeconds(.2f);
                yield return Msg("要是心血来潮的话肯定会的...", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
                // This is set only here, at the very end of the winning branch. The other endings
                // leave it false.
                koyakkuTaoshita = true;
            }
        }
    }

    /// <summary>
    /// The encounter starts only for view 2, only after the reveal, and only until the win. Each
    /// qualifying call starts KoyakkuToujou again.
    /// </summary>
    public override void OnView(int index)
    {
        if (index != 2) return;
        if (!koyakkuSyutsugen) return;
        if (koyakkuTaoshita) return;
        Novel(KoyakkuToujou());
    }
}
