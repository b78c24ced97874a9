using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base of every stage: runs its stories, with their messages, options and items, and clears
/// the stage when the player takes the sword it reveals.
/// </summary>
public class Stage : MonoBehaviour
{
    public StageScreenMgr stageScreenMgr;

    /// <summary>
    /// The index the player chose in the last Options.
    /// </summary>
    protected int selectedOptionIndex;

    /// <summary>
    /// Called by StageScreenMgr when it starts the stage, after the stage's OnEnable.
    /// </summary>
    public virtual void OnStart()
    {
    }

    /// <summary>
    /// Called by StageScreenMgr when the player moves to view index of the stage.
    /// </summary>
    public virtual void OnView(int index)
    {
    }

    protected void Novel(IEnumerator story)
    {
        StartCoroutine(PlayNovel(story));
    }

    IEnumerator PlayNovel(IEnumerator story)
    {
        stageScreenMgr.hideInNovel.SetActive(false);
        yield return story;
        HideMsgPanel();
        stageScreenMgr.hideInNovel.SetActive(true);
    }

    /// <summary>
    /// Shows msg with kao on the face's side. With waitTap it waits for the player's tap; without,
    /// it leaves the message up under the options that follow.
    /// </summary>
    protected IEnumerator Msg(string msg, Sprite kao, NewNovelScreenMgr.FaceType face = NewNovelScreenMgr.FaceType.Right, bool waitTap = true)
    {
        var novel = NewNovelScreenMgr.instance;
        novel.ShowMsg(msg, kao, face);
        if (!waitTap) yield break;
        novel.waitingTap = true;
        yield return new WaitUntil(() => !novel.waitingTap);
    }

    protected void MsgNovel(string msg, Sprite kao, NewNovelScreenMgr.FaceType face)
    {
        Novel(Msg(msg, kao, face));
    }

    protected void MsgNovel(Sprite kao, NewNovelScreenMgr.FaceType face, string[] msgs)
    {
        Novel(Msgs(kao, face, msgs));
    }

    IEnumerator Msgs(Sprite kao, NewNovelScreenMgr.FaceType face, string[] msgs)
    {
        foreach (var msg in msgs)
        {
            yield return Msg(msg, kao, face);
        }
    }

    /// <summary>
    /// Shows one button per option and waits until the player picks one.
    /// </summary>
    protected IEnumerator Options(params string[] options)
    {
        var novel = NewNovelScreenMgr.instance;
        novel.ShowOptions(options);
        yield return new WaitUntil(() => novel.selectedIndex >= 0);
        selectedOptionIndex = novel.selectedIndex;
    }

    protected void HideMsgPanel()
    {
        NewNovelScreenMgr.instance.HideMsgPanel();
    }

    /// <summary>
    /// Shows the item got for a moment, then puts it into the item bar.
    /// </summary>
    protected IEnumerator GetItem(ItemDef item)
    {
        App.instance.PlaySE(App.instance.itemGetSE);
        var itemGetImage = stageScreenMgr.itemGetImage;
        itemGetImage.sprite = item.icon;
        itemGetImage.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        itemGetImage.gameObject.SetActive(false);
        stageScreenMgr.AddItem(item);
    }

    protected IEnumerator Seq(Sequence seq)
    {
        seq.Play();
        yield return new WaitUntil(() => seq.IsComplete());
    }

    protected IEnumerator Anim(Image image, Sprite[] frames, float secondsPerFrame)
    {
        foreach (var frame in frames)
        {
            image.sprite = frame;
            yield return new WaitForSeconds(secondsPerFrame);
        }
    }

    /// <summary>
    /// Fades the screen to black, plays the narration over it, then goes to the end.
    /// </summary>
    protected IEnumerator BlackoutGameOver(StageScreenMgr mgr, Ends.EndType type, IEnumerator narration)
    {
        var filterImage = mgr.alphaFilter.GetComponent<Image>();
        filterImage.color = new Color32(0, 0, 0, 0);
        filterImage.gameObject.SetActive(true);
        yield return Seq(DOTween.Sequence().Append(filterImage.DOFade(1f, 1f)));
        yield return narration;
        yield return mgr.GoToEnd(type);
        filterImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// The sword that stages 1, 2, 3, 4 and 6 reveal: taking it clears the stage.
    /// </summary>
    public void OnClickSeiken()
    {
        stageScreenMgr.StageClear();
    }
}
