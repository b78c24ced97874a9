/*
 * Runs a multi-step item chain around a dancer image, with several endings along the way. Clicking
 * the drunk twice yields a dirty mirror. Answering "是" to the maid while holding it lets her clean
 * it, and dropping the dirty mirror on her exchanges it for the true mirror. Dropping the true
 * mirror on the dancer swaps in the lamia sprite. Clicking her then either slays her or spares
 * her, and sparing her shows `hansu`, whose potion, dropped on the dancer, clears the stage.
 * Private flags shared by these coroutines gate each step and are reset in OnEnable, and positions
 * and the MaouOdori component are restored there too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Stage7 : Stage
{
  /* public変数 */
    public RectTransform keibiin, hansu;
    public Image odoriko;
    public ItemDef kitanaiKagamiDef, sinjitsunoKagamiDef, nikkiDef, hiyakuDef;
    public Sprite odorikoSprite, ramiaSprite;
    public Sprite keibiinKao, nondakureKao, odorikoKao, ramiaKao, hansuKao, maouKao, maidKao, yuushaKao;
    public MaouOdori maou;
    public Sprite[] flashes;
    public Sprite[] slashes;
    public GameObject nikki;

    /// <summary>
    /// Progress flags, each set by one coroutine and tested by others; all start false on enable.
    /// </summary>
    private bool nondakure1, kitanaiKagamiMoratta, kireinisiteAgemsuyo, sinjitsunoKagamiMoratta, ramiaSyutsugen, ramiaTaosita, hansuSyutsugen, hiyakuMoratta;
    /// <summary>
    /// Nullable so the scene's starting X positions are captured only on the first enable and
    /// survive the moves made later.
    /// </summary>
    private float? originalKeibiinX;
    private float? originalHansuX;

    void OnEnable()
    {
        nondakure1 = false;
        kitanaiKagamiMoratta = false;
        kireinisiteAgemsuyo = false;
        sinjitsunoKagamiMoratta = false;
        ramiaSyutsugen = false;
        ramiaTaosita = false;
        hansuSyutsugen = false;
        hiyakuMoratta = false;
        originalKeibiinX = originalKeibiinX ?? keibiin.anchoredPosition.x;
        // `keibiin` is parked at an X equal to the stage screen's width; ShowKeibiin later tweens
        // it back to the captured original X.
        keibiin.anchoredPosition = new Vector2(stageScreenMgr.GetComponent<RectTransform>().sizeDelta.x, 0);
        originalHansuX = originalHansuX ?? hansu.anchoredPosition.x;
        // Restores `hansu` to its captured X, undoing the relative 50-unit move made in
        // DropOdoriko.
        hansu.anchoredPosition = new Vector2(originalHansuX.Value, hansu.anchoredPosition.y);
        hansu.gameObject.SetActive(false);
        keibiin.gameObject.SetActive(false);
        odoriko.gameObject.SetActive(true);
        Globals.SetAlpha(odoriko, 1f);
        odoriko.sprite = odorikoSprite;
        // DropOdoriko destroys this component, so it is re-added here; otherwise the Modoru call
        // in ClickOdoriko would find no component on a later play.
        if (odoriko.GetComponent<MaouOdori>() == null) odoriko.gameObject.AddComponent<MaouOdori>();
        nikki.SetActive(true);
    }


    //オドリコOBJクリック
    public void OnClickOdoriko()
    {
        Novel(ClickOdoriko());
    }

    IEnumerator ClickOdoriko()
    {
        // Guard order matters: once `hansu` has appeared or the lamia is defeated, clicks are
        // ignored, and once she is revealed, clicks are redirected to ClickRamia.
        if (hansuSyutsugen) yield break;
        if (ramiaTaosita) yield break;

        if (ramiaSyutsugen) { yield return StartCoroutine(ClickRamia()); yield break; }

        // Before the reveal, every click plays Modoru and then the guard scene, which always ends
        // in the OSAWARI end.
        yield return Seq(odoriko.GetComponent<MaouOdori>().Modoru());
        yield return ShowKeibiin("这位客人、乱碰舞女可是会给大家带来困扰的。");
    }

    IEnumerator ClickRamia()
    {
      yield return Msg("呜呜...没想到我这么快就暴露了真实模样...你是勇者吗？",
          ramiaKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return Msg("这样啊，那么你是来退治我的咯...",
          ramiaKao, NewNovelScreenMgr.FaceType.Right, false);
      yield return Options(new string[] { "是", "否" });
      HideMsgPanel();
      // Index 0 "是" plays the slash frames, fades the dancer out and sets `ramiaTaosita`; this
      // branch never calls StageClear.
      if(selectedOptionIndex == 0)
      {
        yield return new WaitForSeconds(0.2f);
        App.instance.PlaySE(App.instance.kendeKiruSE);
        Image slash = odoriko.transform.Find("Slash").GetComponent<Image>();
        slash.gameObject.SetActive(true);
        yield return Anim(slash, slashes, 0.02f);
        slash.gameObject.SetActive(false);
        var seq = DOTween.Sequence()
                        .Append(odoriko.DOFade(0f, 0.5f));
        yield return Seq(seq);
        odoriko.gameObject.SetActive(false);
        ramiaTaosita = true;
        yield break;
      }
      else if(selectedOptionIndex == 1)
      {
        yield return Msg("你不退治我吗...？你这勇者真是个不可思议的人呢。",
            ramiaKao, NewNovelScreenMgr.FaceType.Right, true);
        hansu.gameObject.SetActive(true);
        var seq = DOTween.Sequence();
        Image hansuImage = hansu.GetComponent<Image>();
        // Alpha is forced to 0 before the 1 s fade-in, so `hansu` appears from invisible even if
        // it was visible earlier.
        Globals.SetAlpha(hansuImage, 0);
        seq.Append(hansuImage.DOFade(1.0f, 1.0f));
        yield return Seq(seq);
        hansuSyutsugen = true;

        yield break;
      }
    }

    IEnumerator ShowKeibiin(string msg)
    {
      keibiin.gameObject.SetActive(true);
      var seq = DOTween.Sequence()
                    .Append(keibiin.DOLocalMoveX(originalKeibiinX.Value, 0.5f));
      yield return Seq(seq);

      yield return Msg(msg, keibiinKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return stageScreenMgr.GoToEnd(Ends.EndType.OSAWARI, true);
    }

    IEnumerator DropOdoriko()
    {
      // The potion branch is tested first, so once the potion has been received the mirror branch
      // below can no longer be reached from a drop; a failed UseItem simply exits.
      if (hiyakuMoratta)
      {
        bool used = stageScreenMgr.UseItem(hiyakuDef.itemName, consumeItem: true);
        if (!used) yield break;

        App.instance.StopBGM();
        App.instance.PlaySE(App.instance.kaifukuSE);
        odoriko.sprite = odorikoSprite;
        Image flash = odoriko.transform.Find("Flash").GetComponent<Image>();
        flash.gameObject.SetActive(true);
        yield return Anim(flash, flashes, 0.03f);
        flash.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("骗人的吧...明明已经没有在使用幻术了...",
          odorikoKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return new WaitForSeconds(0.5f);
        App.instance.PlayBGM(App.instance.kaiketuBGM);
        yield return Msg("这样，就能与我结婚了吧。",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("为什么，要给我这样的药。你已经知道我是魔物了吗？",
          odorikoKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("途中我就注意到了哦。毕竟与你见面的时候就能闻到一股蛇臭味。",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("真失礼啊，但是...我就是喜欢这样的你。",
          odorikoKao, NewNovelScreenMgr.FaceType.Right, true);
        // Moves `hansu` 50 units left relative to where it stands; OnEnable puts it back.
        yield return Seq(DOTween.Sequence().Append(hansu.DOLocalMoveX(-50f, 1f).SetRelative(true)));
        yield return Msg("拉米亚小姐！",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("感觉在这很电灯泡哎，还是走吧...",
          yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
        yield return Msg("请等等！我在半路捡到了这把圣剑，可以的话，请勇者大人使用它吧！",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
        // The only StageClear call in this stage.
        stageScreenMgr.StageClear();
        yield break;
      }

      // After the reveal, further mirror drops are ignored until the potion is held.
      if (ramiaSyutsugen) { yield break; }

      // 真実の鏡をドロップ

      bool use = stageScreenMgr.UseItem(sinjitsunoKagamiDef.itemName, consumeItem: true);
      if (!use) yield break;

      // Modoru needs the component, so it runs to completion before the component is destroyed.
      yield return Seq(odoriko.GetComponent<MaouOdori>().Modoru());
      Destroy(odoriko.GetComponent<MaouOdori>());
      App.instance.PlaySE(App.instance.kaifukuSE);
      odoriko.sprite = ramiaSprite;
      Image kagamiFlash = odoriko.transform.Find("Flash").GetComponent<Image>();
      kagamiFlash.gameObject.SetActive(true);
      yield return Anim(kagamiFlash, flashes, 0.03f);
      kagamiFlash.gameObject.SetActive(false);
      ramiaSyutsugen = true;
    }

    public void OnDropOdoriko()
    {
        Novel(DropOdoriko());
    }

    #region 日記Stage7

    IEnumerator GameOverNikki()
    {
        yield return Msg("今天我很高兴。因为今天是能取悦很多人，能跳舞的好日子。我真的很高兴。",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("使用了拉米亚的幻术，变成了舞女，我知道一旦暴露了我可能会被杀掉。",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("但，至少现在，我只祈求这幸福的瞬间能够再延长一点",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return new WaitForSeconds(0.5f);
        yield return Msg("话说回来，我这几天收到了常客——骑士汉斯先生的求婚。",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("他真的是个很出色的人，如果我不是魔物的话，我真的很想和他在一起。",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("因我是魔物无法与他在一起，所以我拒绝了他，但是我衷心的向神明祈求汉斯先生能变得幸福。",
            null, NewNovelScreenMgr.FaceType.None, true);
        yield return Msg("虽然我很清楚，神明恐怕是听不到我这魔物的愿望的....",
            null, NewNovelScreenMgr.FaceType.None, true);
    }

    IEnumerator ClickNikki()
    {
        nikki.SetActive(false);
        yield return GetItem(nikkiDef);
        // Taking the diary always leads straight to the RAMIA_NIKKI game over once the item has
        // been granted.
        yield return BlackoutGameOver(stageScreenMgr, Ends.EndType.RAMIA_NIKKI, GameOverNikki());
    }

    public void OnClickNikki()
    {
        Novel(ClickNikki());
    }
    #endregion

    //ハンスクリック
    IEnumerator ClickHansu()
    {
      // The potion is handed out only once.
      if (hiyakuMoratta)
      {
          yield break;
      }
      yield return Msg("哈...哈...终于找到了，能让魔物变成人类的药！",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return Msg("但是能对魔物使用它的似乎只有勇者..",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return Msg("什么！？你就是勇者吗！？",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return Msg("求你了！！对她使用这个吧！！",
          hansuKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return GetItem(hiyakuDef);
      hiyakuMoratta = true;
    }

    public void OnClickHansu()
    {
        Novel(ClickHansu());
    }

    //呑んだくれクリック
    IEnumerator ClickNondakure()
    {
      if(ramiaSyutsugen)
      {
            yield return Msg("魔，魔物啊！！我要退票钱！！！",
                nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
            yield break;
      }

      // Trace: the first click sets `nondakure1` and plays these lines, the second click gives the
      // dirty mirror, and the third and later clicks repeat these lines because
      // `kitanaiKagamiMoratta` is now true.
      if (!nondakure1 || kitanaiKagamiMoratta)
      {
          if (!nondakure1) nondakure1 = true;
          yield return Msg("唔哦，太棒了，舞女拉米亚酱真是太棒了！白天就一边喝酒一边看舞女跳舞",
              nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
          yield return Msg("真是给幸福的人生添彩。",
              nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
          yield break;
      }

      kitanaiKagamiMoratta = true;

      yield return Msg("唔，话说我刚才在路上捡到了这枚脏镜子。",
          nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return Msg("虽然看上去只是个垃圾，不过你要的话就给你好了。",
          nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return GetItem(kitanaiKagamiDef);
    }

    //呑んだくれクリック
    public void OnClickNondakure()
    {
        Novel(ClickNondakure());
    }

    //魔王クリック
    IEnumerator ClickMaou()
    {
      // Clicking this always ends in the MAOU end.
      yield return Seq(maou.Modoru());
      yield return Msg("你，你看到我跳舞啦！！！",
          maouKao, NewNovelScreenMgr.FaceType.Right, true);
      yield return stageScreenMgr.GoToEnd(Ends.EndType.MAOU, true);
    }

    //魔王クリック
    public void OnClickMaou()
    {
        Novel(ClickMaou());
    }

    //メイドクリック
    IEnumerator ClickMaid()
    {
      if(kireinisiteAgemsuyo)
      {
          yield break;
      }
      yield return Msg("魔王大人的舞蹈真让人开心呢。",
          maidKao, NewNovelScreenMgr.FaceType.Right, false);
      yield return Options(new string[] { "是", "否" });
      // Index 0 with the dirty mirror in hand sets the flag; without the mirror nothing changes,
      // so the maid can be asked again.
      if (selectedOptionIndex == 0)
      {
        yield return Msg("对吧！",
            maidKao, NewNovelScreenMgr.FaceType.Right, true);

        if(kitanaiKagamiMoratta)
        {
          yield return new WaitForSeconds(0.25f);
          yield return Msg("咦？这枚镜子是什么？感觉很脏的样子呢。",
              maidKao, NewNovelScreenMgr.FaceType.Right, true);
          yield return Msg("如果可以的话就让我来把它擦干净吧。",
              maidKao, NewNovelScreenMgr.FaceType.Right, true);
          kireinisiteAgemsuyo = true;
        }
        yield break;
      }
      else if (selectedOptionIndex == 1)
      {
        yield return Msg("魔王大人在跳舞，你居然不觉得开心？明明是勇者肚量却这么小",
            maidKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return Msg("我不记得有把你培育成这样的孩子！！",
            maidKao, NewNovelScreenMgr.FaceType.Right, true);
        yield return new WaitForSeconds(0.2f);
        App.instance.PlaySE(App.instance.hirateSE);
        // Shakes this stage's own RectTransform for 1 s with strength 30 and vibrato 10 before the
        // MAID_KOWAI end.
        yield return Seq(DOTween.Sequence().Append(GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90, false, true)));
        yield return new WaitForSeconds(0.5f);
        yield return Msg("把女仆惹怒了好可怕啊...",
            yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
        yield return stageScreenMgr.GoToEnd(Ends.EndType.MAID_KOWAI, true);
        yield break;
      }
    }

    //メイドクリック
    public void OnClickMaid()
    {
        Novel(ClickMaid());
    }

    IEnumerator DropMaid()
    {
      if (sinjitsunoKagamiMoratta)
      {
        yield break;
      }
      // Dropping works only after the maid has offered to clean the mirror and before the true
      // mirror has been received.
      if(!kireinisiteAgemsuyo)
      {
        yield break;
      }

      bool use = stageScreenMgr.UseItem(kitanaiKagamiDef.itemName, consumeItem: true);
      if(!use)
      {
        yield break;
      }

      // The true mirror is granted only after the dirty one has been consumed.
      yield return GetItem(sinjitsunoKagamiDef);
      sinjitsunoKagamiMoratta = true;
    }

    public void OnDropMaid()
    {
        Novel(DropMaid());
    }
}
