/*
 * Runs a stage where poison slimes can be cut down only after they are painted, and the girl is
 * cured with the gedoku item that appears after the last kill. OnEnable resets every flag, counter
 * and sprite each time the stage object is enabled, so the stage can be replayed. The public On*
 * methods are input entry points that hand coroutines to Novel, and the coroutines share the flags
 * below. The flow runs in this order: ClickGirl gives the paint, OnDropPaintAtPoisonSlime marks
 * slimes, ClickPoisonSlime sends marked slimes to KillSlime, the final kill reveals gedoku, and
 * DropAtGirl unlocks the sword scene in ClickGirl.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class Stage2 : Stage
{
    public ItemDef paintDef;
    public ItemDef gedokuDef;

    public Sprite attackedSlimeSprite;
    public Sprite gedokuSlimeSprite;
    public Sprite normalSlimeSprite;

    public GameObject gedoku;

    /// <summary>
    /// Set when the girl hands over the paint, so she offers it only once per play of the stage.
    /// </summary>
    private bool gotPaint;

    /// <summary>
    /// Incremented by each KillSlime call and compared with slimeNum to decide when gedoku appears.
    /// </summary>
    private int beatenSlimeNum;
    /// <summary>
    /// Count of children named PoisonSlime, recomputed in OnEnable.
    /// </summary>
    private int slimeNum;

    public Sprite dokuSlimeKao;
    public Sprite slimeKao;

    public Sprite girlKao;
    public Sprite naottaGirlKao;

    public Sprite[] slashes;
    public Sprite[] heals;

    public Image seiken;

    public Image girl;
    public Sprite normalGirlSprite;
    public Sprite poisoneGirlSprite;

    private bool healedGirl;
    private bool showedSword;

    /// <summary>
    /// Keyed by GameObject instance ID. Only true is ever stored, so the presence of a key alone
    /// marks a painted slime.
    /// </summary>
    private Dictionary<int, bool> slimePainteds = new Dictionary<int, bool>();

    private void OnEnable()
    {
        slimeNum = 0;

        // Slimes are the children of this object's first child, so the hierarchy order matters.
        var slimesTransform = transform.GetChild(0);
        for (var i = 0; i < slimesTransform.childCount; i++)
        {
            var slime = slimesTransform.GetChild(i);
            // Reactivates slimes that KillSlime hid and restores the alpha it faded to 0. The
            // child named TapArea keeps its own alpha.
            slime.gameObject.SetActive(true);
            var image = slime.GetComponent<Image>();
            if (image != null && image.name != "TapArea")
            {
                Globals.SetAlpha(image, 1);
            }

            if (slime.name == "PoisonSlime")
            {
                slimeNum++;
                // Undoes the painted sprite set by OnDropPaintAtPoisonSlime.
                slime.GetComponent<Image>().sprite = normalSlimeSprite;
            }
           
        }
        
        girl.sprite = poisoneGirlSprite;

        seiken.gameObject.SetActive(false);
        // The sword starts active-less and transparent so that ClickGirl can show it and fade it
        // in from 0.
        Globals.SetAlpha(seiken.GetComponent<Image>(), 0);

        gedoku.SetActive(false);

        gotPaint = false;
        slimePainteds.Clear();

        beatenSlimeNum = 0;

        healedGirl = false;
        showedSword = false;
    }

    IEnumerator ClickPoisonSlime(GameObject slime)
    {
        var id = slime.GetInstanceID();

        // 如果刷过油漆了直接转入KillSlime流程
        if (slimePainteds.ContainsKey(id) && slimePainteds[id])
        {
            yield return KillSlime(slime);
            yield break;
        }

        App.instance.PlaySE(App.instance.poisonSE);
        var filterImage = stageScreenMgr.alphaFilter.GetComponent<Image>();
        filterImage.gameObject.SetActive(true);
        // Green filter. The first step fades it to alpha 0.4 in 0.25s while the stage shakes for
        // 0.5s alongside it, and the fade-out follows, so the effect lasts about 1.2s.
        filterImage.color = new Color32(0, 128, 0, 255);
        var seq = DOTween.Sequence();
        seq.Append(filterImage.DOFade(255 * 0.4f / 255.0f, 0.25f));
        seq.Join(GetComponent<RectTransform>().DOShakePosition(0.5f, 20, 10, 90, false, true));
        seq.Append(filterImage.DOFade(0, 0.7f));
        yield return Seq(seq);
        filterImage.gameObject.SetActive(false);

        yield return Msg("我们是有毒的，你直接接触的话就会丧命哦。", dokuSlimeKao, NewNovelScreenMgr.FaceType.Right);
        // Touching an unpainted slime always ends the run with the SLIME_POISON ending.
        yield return stageScreenMgr.GoToEnd(Ends.EndType.SLIME_POISON);
    }

    public void OnClickPoisonSlime(GameObject slime)
    {
        Novel(ClickPoisonSlime(slime));
    }


    IEnumerator KillSlime(GameObject slime)
    {
        beatenSlimeNum++;
        // Equality test, so with three poison slimes the third kill reveals gedoku. It is placed
        // at that slime's anchored position before the slime is cut and faded.
        if (beatenSlimeNum == slimeNum)
        {
            gedoku.SetActive(true);
            gedoku.GetComponent<RectTransform>().anchoredPosition = slime.GetComponent<RectTransform>().anchoredPosition;
            yield return Msg("作为使用毒的怪带着解毒草那是必然的...", slimeKao, NewNovelScreenMgr.FaceType.Right);
        }

        App.instance.PlaySE(App.instance.kendeKiruSE);
        var image = slime.GetComponent<Image>();
        image.sprite = attackedSlimeSprite;
        var slash = slime.transform.Find("Slash").GetComponent<Image>();
        slash.gameObject.SetActive(true);
        yield return Anim(slash, slashes, 0.02f);
        slash.gameObject.SetActive(false);

        var killSlimeSeq = DOTween.Sequence();
        killSlimeSeq.Append(image.DOFade(0, 0.5f));
        killSlimeSeq.AppendCallback(() =>
        {
            // Runs only after the 0.5s fade. An inactive object receives no clicks, so each slime
            // is killed and counted once until OnEnable restores it.
            slime.SetActive(false);
        });
        yield return Seq(killSlimeSeq);
    }




    IEnumerator ClickGedoku()
    {
        // Hidden before the item is granted, so the pickup happens once.
        gedoku.SetActive(false);
        yield return GetItem(gedokuDef);
    }

    public void OnClickGedoku()
    {
        Novel(ClickGedoku());
    }


    public void OnDropPaintAtPoisonSlime(Image slime)
    {
        // UseItem runs before the painted check, so it is still called when the slime was already
        // painted. A false result stops everything here.
        var used = stageScreenMgr.UseItem(paintDef.itemName, false);
        if (!used) return;

        var id = slime.gameObject.GetInstanceID();

        // 已经刷过油漆了
        if (slimePainteds.ContainsKey(id) && slimePainteds[id]) return;
        App.instance.PlaySE(App.instance.penkiSE);
        slime.sprite = gedokuSlimeSprite;

        // From now on ClickPoisonSlime routes this slime to KillSlime.
        slimePainteds[id] = true;
    }



    public void OnDropAtGirl()
    {
        Novel(DropAtGirl());
    }

    IEnumerator DropAtGirl()
    {
        var used = stageScreenMgr.UseItem(gedokuDef.itemName, true);
        // Without a successful UseItem the girl keeps her poisoned sprite.
        if (!used) yield break;

        App.instance.PlaySE(App.instance.kaifukuSE);
        girl.sprite = normalGirlSprite;
        var heal = girl.transform.Find("Heal").GetComponent<Image>();
        heal.gameObject.SetActive(true);
        yield return Anim(heal, heals, 0.03f);
        heal.gameObject.SetActive(false);
        // Set only after the heal animation finishes. This is what ClickGirl checks.
        healedGirl = true;
    }



    IEnumerator ClickGirl()
    {
        // The sword scene plays once. Later clicks do nothing.
        if (showedSword) yield break;

        if (healedGirl)
        {
            // Set before the dialogue starts, so a click during the messages returns at the first
            // guard.
            showedSword = true;
            seiken.gameObject.SetActive(true);
            App.instance.PlayBGM(App.instance.kaiketuBGM);
            yield return Msg("谢谢你！真没想到你会救我！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("这份恩情我一定会报答你的！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("对了，就把这段时间捡来的剑送给你吧！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);
            yield return Msg("什么？这是圣剑吗？嘛不管怎样能帮到你真是太好了！", naottaGirlKao, NewNovelScreenMgr.FaceType.Right);

            var seq = DOTween.Sequence();
            seq.Append(seiken.DOFade(1, 1f));
            yield return Seq(seq);
            yield break;
        }

        yield return Msg("没有想到我居然被毒史莱姆袭击了...虽然拼命的逃到这边来了", girlKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("但是继续处于中毒状态的话，肯定会撑不住的。", girlKao, NewNovelScreenMgr.FaceType.Right);
        yield return Msg("不知有没有人身上带着解毒草呢...", girlKao, NewNovelScreenMgr.FaceType.Right);

        // The paint is handed over after the hint dialogue, only on the first talk while she is
        // still poisoned.
        if (!gotPaint)
        {
            yield return new WaitForSeconds(0.3f);
            yield return Msg("话说这有一罐蓝色油漆，虽然不知道能用在哪里但还是先给你吧。", girlKao, NewNovelScreenMgr.FaceType.Right);
            gotPaint = true;
            yield return GetItem(paintDef);
        }

    }

    public void OnClickGirl()
    {
        Novel(ClickGirl());
    }
}
