/*
 * Runs a stage where poison slimes must first be treated with the dokukesiDef item before they can
 * be cut, and where coins dropped on the bukiya object buy either bukiyaSeiken or a second
 * dokukesiDef. OnEnable resets all state each time the stage is enabled, and OnStart plays the
 * opening dialogue. DropPoisonSlime records treated slimes in slimePainteds, which makes
 * ClickPoisonSlime call KillSlime instead of going to the poison ending. Buying bukiyaSeiken leads
 * to the NISE_SEIKEN game over through ClickBukiyaSeiken. Buying the second item sets
 * boughtDokukesi, which lets DropGirl heal the girl, and ClickGirl then reveals seiken.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage3 : Stage
{
    public ItemDef dokukesiDef;
    public ItemDef coinDef;
    public ItemDef niseSeikenDef;
    public Sprite attackedSlimeSprite;
    public Sprite normalSlimeSprite;
    public Sprite gedokuSlimeSprite;

    public GameObject bukiyaCoin;
    public GameObject seiken;

    public Image girl;
    public Sprite normalGirlSprite;
    public Sprite poisonGirlSprite;

    public Image bukiyaSeiken;

    /// <summary>
    /// Set only by choosing the second option in DropBukiya. It changes both how DropGirl uses the
    /// item and whether ClickGirl speaks.
    /// </summary>
    private bool boughtDokukesi;
    /// <summary>
    /// Makes ClickBukiya hand out the first dokukesiDef only once.
    /// </summary>
    private bool dokukesiGot;

    private bool healGirl;
    private bool showedSword;

    /// <summary>
    /// Number of slimes treated so far. DropPoisonSlime compares it with slimeNum - 1.
    /// </summary>
    private int healPoinsonNum;
    /// <summary>
    /// Coins given to the bukiya object. It is never reduced, so every drop from the third on opens
    /// the choice again.
    /// </summary>
    private int consumedCoin;
    private int slimeNum;

    public Sprite dokuSlimeKao;
    public Sprite yuushaKao;

    public Sprite girlKao;
    public Sprite naottaGirlKao;
    public Sprite bukiyaKao;

    public Sprite[] slashes;
    public Sprite[] heals;

    /// <summary>
    /// Despite its name, this holds slimes treated in DropPoisonSlime, keyed by instance ID. Only
    /// true is stored.
    /// </summary>
    private Dictionary<int, bool> slimePainteds = new Dictionary<int, bool>();

    private void OnEnable()
    {
        slimeNum = 0;
        // Same child layout and reset as the slime loop in Stage2: the first child holds the
        // slimes, TapArea keeps its alpha, and PoisonSlime children are counted.
        var slimesTransform = transform.GetChild(0);
        for (var i = 0; i < slimesTransform.childCount; i++)
        {
            var slime = slimesTransform.GetChild(i);
            slime.gameObject.SetActive(true);
            var image = slime.GetComponent<Image>();
            if (image != null && image.name != "TapArea")
            {
                Globals.SetAlpha(image, 1);
            }

            if (slime.name == "PoisonSlime")
            {
                slimeNum++;
                slime.GetComponent<Image>().sprite = normalSlimeSprite;
            }
        }
        bukiyaSeiken.gameObject.SetActive(false);
        // Both swords start hidden and transparent. Each is activated and faded to 1 by its own
        // sequence later.
        Globals.SetAlpha(bukiyaSeiken, 0);

        healGirl = false;
        showedSword = false;

        girl.sprite = poisonGirlSprite;
        boughtDokukesi = false;
        healPoinsonNum = 0;
        consumedCoin = 0;
        bukiyaCoin.SetActive(false);
        seiken.SetActive(false);
        Globals.SetAlpha(seiken.GetComponent<Image>(), 0);
        dokukesiGot = false;

        slimePainteds.Clear();
    }

    public override void OnStart()
    {
        Novel(Op());
    }

    IEnumerator Op()
    {
        // The opening plays on each OnStart through Novel, before the player acts.
        yield return Msg("我们已经做好了防油漆措施哦。", dokuSlimeKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("话说回来能用油漆让他们的毒无效啥的，连我自己都觉得扯淡。找找其他办法吧。", yuushaKao, NewNovelScreenMgr.FaceType.Left);
    }

    /// <summary>
    /// Same poison ending as Stage2. The difference is that KillSlime here keeps no count and
    /// reveals nothing.
    /// </summary>
    IEnumerator ClickPoisonSlime(Image slime)
    {
        var id = slime.gameObject.GetInstanceID();

        // 如果刷过油漆了直接转入KillSlime流程
        if (slimePainteds.ContainsKey(id) && slimePainteds[id])
        {
            yield return KillSlime(slime);
            yield break;
        }

        App.instance.PlaySE(App.instance.poisonSE);
        var filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
        filterImage.gameObject.SetActive(true);
        filterImage.color = new Color32(0, 128, 0, 255);
        var seq = DOTween.Sequence();
        seq.Append(filterImage.DOFade(255 * 0.4f / 255.0f, 0.25f));
        seq.Join(GetComponent<RectTransform>().DOShakePosition(0.5f, 20, 10, 90, false, true));
        seq.Append(filterImage.DOFade(0, 0.7f));
        yield return Seq(seq);
        filterImage.gameObject.SetActive(false);

        yield return Msg("我们是有毒的，你直接接触的话就会丧命哦。", dokuSlimeKao, NewNovelScreenMgr.FaceType.Right);
        yield return stageScreenMgr.GoToEnd(Ends.EndType.SLIME_POISON);
    }

    public void OnClickPoisonSlime(Image slime)
    {
        Novel(ClickPoisonSlime(slime));
    }

    IEnumerator ClickGirl()
    {
        // The sword reveal plays once. Later clicks do nothing.
        if (showedSword) yield break;

        if (healGirl)
        {
            showedSword = true;
            // seiken is activated inside the sequence callback, so it appears at alpha 0 and fades
            // to 1 over 1s.
            App.instance.PlayBGM(App.instance.kaiketuBGM);
            yield return Msg("真是的...你真是个笨蛋啊。没有钱的话你怎么买圣剑啊？", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("但是，你的运气很好。其实刚才，风把这把圣剑吹到这来了。", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            var seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                seiken.SetActive(true);
            });
            seq.Append(seiken.GetComponent<Image>().DOFade(1, 1f));
            yield return Seq(seq);
            yield break;
        }

        // After the second item is bought but before she is healed, clicking her is silent.
        if (boughtDokukesi) yield break;

        yield return Msg("你肯定在想为什么还是我吧...？", girlKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("自己现在这样也挺难为情的，很抱歉这回我并没有带着圣剑哦。", girlKao, NewNovelScreenMgr.FaceType.Right);
    }

    public void OnClickGirl()
    {
        Novel(ClickGirl());
    }

    IEnumerator DropGirl()
    {
        // Before buying, the item is passed with false and only the refusal dialogue plays. After
        // buying, it is passed with true and the heal runs.
        var consume = boughtDokukesi;
        var dokukesi = stageScreenMgr.UseItem(dokukesiDef.itemName, consume);

        if (!dokukesi) yield break;

        if (!boughtDokukesi)
        {
            yield return Msg("什么？你要把解毒草给我吗...", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("但是没有这解毒草的话，你就不能打倒毒史莱姆拿钱买圣剑了吧。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("如果是为了打倒魔王的话，我这条命不要也罢。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("你不必在意我了，先去完成你的使命吧。", girlKao, NewNovelScreenMgr.FaceType.Right);
            yield break;
        }

        App.instance.PlaySE(App.instance.kaifukuSE);
        girl.sprite = normalGirlSprite;

        var heal = girl.transform.Find("Heal").GetComponent<Image>();
        heal.gameObject.SetActive(true);
        yield return Anim(heal, heals, 0.03f);
        heal.gameObject.SetActive(false);

        // Set after the heal animation, so ClickGirl reveals the sword only on a later click.
        healGirl = true;
    }

    public void OnDropGirl()
    {
        Novel(DropGirl());
    }

    public void OnDropPoisonSlime(Image slime)
    {
        Novel(DropPoisonSlime(slime));
    }

    IEnumerator DropPoisonSlime(Image slime)
    {
        var id = slime.gameObject.GetInstanceID();

        // 已经治过了
        if (slimePainteds.ContainsKey(id) && slimePainteds[id]) yield break;

        var consumeItem = false;
        // With three slimes, the first two treatments pass false and the third passes true. When
        // slimeNum is 0 this never holds.
        if (healPoinsonNum == slimeNum - 1) consumeItem = true;

        var dokukesi = stageScreenMgr.UseItem(dokukesiDef.itemName, consumeItem);

        if (!dokukesi) yield break;

        App.instance.PlaySE(App.instance.kaifukuSE);
        slime.sprite = gedokuSlimeSprite;

        var heal = slime.transform.Find("Heal").GetComponent<Image>();
        heal.gameObject.SetActive(true);
        yield return Anim(heal, heals, 0.03f);
        heal.gameObject.SetActive(false);


        // Counted after the animation, so the next drop sees the updated count when it chooses the
        // flag.
        healPoinsonNum++;


        // From now on a click on this slime goes to KillSlime.
        slimePainteds[id] = true;
    }



    IEnumerator KillSlime(Image slime)
    {
        App.instance.PlaySE(App.instance.kendeKiruSE);
        slime.sprite = attackedSlimeSprite;
        var slash = slime.transform.Find("Slash").GetComponent<Image>();
        slash.gameObject.SetActive(true);
        yield return Anim(slash, slashes, 0.02f);
        slash.gameObject.SetActive(false);

        var seq = DOTween.Sequence();
        seq.Append(slime.DOFade(0, 0.5f));
        seq.AppendCallback(() =>
        {
            // Runs after the fade. The inactive slime takes no clicks until OnEnable.
            slime.gameObject.SetActive(false);
        });
        yield return Seq(seq);

    }

    IEnumerator ClickBukiya()
    {
        if (dokukesiGot) yield break;
        // Set before the dialogue, so repeated clicks while it plays do not give a second item.
        dokukesiGot = true;

        yield return Msg("你说只要能打倒毒史莱姆就能拿钱买圣剑？正好我有卖呢。", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("给你，对他们用这个就能让他们的毒消失。", bukiyaKao, NewNovelScreenMgr.FaceType.Right);
        yield return GetItem(dokukesiDef);
    }

    public void OnClickBukiya()
    {
        Novel(ClickBukiya());
    }

    IEnumerator DropBukiya()
    {
        // Each successful drop uses one coin and adds one to consumedCoin. A failed use does
        // nothing.
        var useCoin = stageScreenMgr.UseItem(coinDef.itemName, true);
        if (!useCoin) yield break;

        consumedCoin++;
        bukiyaCoin.SetActive(true);
        var coinImage = bukiyaCoin.GetComponent<Image>();
        Globals.SetAlpha(coinImage, 1);
        var seq = DOTween.Sequence();
        // The coin flash shows at alpha 1, waits 0.25s, fades out over 0.75s, then hides, for
        // about 1s in total.
        seq.AppendInterval(0.25f);
        seq.Append(coinImage.DOFade(0, 0.75f));
        seq.AppendCallback(() =>
        {
            bukiyaCoin.SetActive(false);
        });

        yield return Seq(seq);
        // With 0 or 1 coins given before this drop the method stops here. The third coin reaches
        // the choice.
        if (consumedCoin < 3) yield break;

        // Passes false as the last argument, unlike the game-over messages, and then shows the two
        // options. The panel is hidden after the choice.
        yield return Msg("做的好，这些钱卖你圣剑也可以，但是你也能用来买另一份解毒草哦。", bukiyaKao, NewNovelScreenMgr.FaceType.Right, false);
        yield return Options(new string[] { "圣剑", "解毒草" });
        HideMsgPanel();
        // Option 0 reveals bukiyaSeiken, whose click is handled by ClickBukiyaSeiken.
        if (selectedOptionIndex == 0)
        {
            seq = DOTween.Sequence()
            .AppendCallback(() =>
            {
                bukiyaSeiken.gameObject.SetActive(true);
            })
            .Append(bukiyaSeiken.DOFade(1, 1));
            yield return Seq(seq);
            yield break;

        }

        // Option 1 sets boughtDokukesi before granting the item, so the next DropGirl heals her.
        if (selectedOptionIndex == 1)
        {
            boughtDokukesi = true;
            yield return GetItem(dokukesiDef);
        }
    }

    public void OnDropBukiya()
    {
        Novel(DropBukiya());
    }

    IEnumerator GameOverBukiyaSeiken()
    {
        // Narration with no face image, played by BlackoutGameOver.
        yield return Msg("然而这把圣剑，是伪造的", null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("然后，当勇者走出武器店时，发现门外的女骑士，已经静悄悄的离世了。", null, NewNovelScreenMgr.FaceType.None, true);
    }

    IEnumerator ClickBukiyaSeiken()
    {
        // Hidden before the item is granted, so the pickup and game over start once.
        bukiyaSeiken.gameObject.SetActive(false);
        yield return GetItem(niseSeikenDef);
        // Picking up this sword always ends the stage with NISE_SEIKEN, after the narration above.
        yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.NISE_SEIKEN, GameOverBukiyaSeiken());
    }

    public void OnClickBukiyaSeiken()
    {
        Novel(ClickBukiyaSeiken());
    }

    IEnumerator ClickCoin(GameObject coin)
    {
        // The clicked coin object is hidden first, then one coinDef is added. Each coin object
        // gives one item until the stage is enabled again.
        coin.SetActive(false);
        yield return GetItem(coinDef);
    }

    public void OnClickCoin(GameObject coin)
    {
        Novel(ClickCoin(coin));
    }


}
