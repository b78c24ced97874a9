/*
 * Stage logic driven by clicks and drops. Each public OnClick or OnDrop handler passes a private
 * coroutine to base.Novel, and those coroutines run dialogue, DOTween sequences and item handling
 * through inherited Stage helpers. OnEnable resets all scene state so the stage can be replayed
 * from its start. Coins taken from the scene are dropped on the merchant, and the fourth accepted
 * coin reveals the sword. Clicking maouSlime leads to the SLIME_TUYOI ending instead.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage1 : Stage
{
	private void OnEnable()
	{
		// Runs on every enable, so each field that a coroutine changes (coin count, hint flag,
		// sword, slime scale) is put back here.
		this.consumedCoin = 0;
		// ClickMaouSlime tweens maouSlime to Vector3.one. The first enable therefore records the
		// scene's scale, and each later enable restores it.
		if (this.originalMaouSlimeScale == null)
		{
			this.originalMaouSlimeScale = this.maouSlime.localScale;
		}
		else
		{
			this.maouSlime.localScale = this.originalMaouSlimeScale.Value;
		}
		// Slimes and coins deactivate themselves when used. Re-activating every child of the first
		// child brings them all back.
		Transform root = base.transform.GetChild(0);
		for (int i = 0; i < root.childCount; i++)
		{
			Transform element = root.GetChild(i);
			element.gameObject.SetActive(true);
			Image image = element.GetComponent<Image>();
			// Faded objects are reset to full alpha. Anything named TapArea keeps its own alpha.
			if (image != null && image.name != "TapArea")
			{
				Globals.SetAlpha(image, 1f);
			}
			if (element.name == "Slime")
			{
				// A slime left showing the attacked sprite from ClickSlime gets its normal sprite
				// back, and its Slash overlay is hidden.
				element.GetComponent<Image>().sprite = this.normalSlimeSprite;
				element.transform.Find("Slash").gameObject.SetActive(false);
			}
		}
		this.dragSetumei = false;
		this.sword.gameObject.SetActive(false);
		// The sword starts transparent so that the fade in DropAtMarchant goes from 0 to 1.
		Globals.SetAlpha(this.sword, 0f);
		this.showedSword = false;
	}

	public override void OnStart()
	{
		base.Novel(this.Op());
	}

	private IEnumerator Op()
	{
		yield return base.Msg("唔...这里是哪里？", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
		yield return base.Msg("勇者啊，你所在的是和我魔法相连的与现实不同的世界...", this.maouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return base.Msg("你需要在这个世界寻找打倒我的圣剑。", this.maouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return base.Msg("完美找出所有圣剑的时候，你就能从这个世界脱出，与我再次决战。", this.maouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return base.Msg("真的吗...感谢你如此体贴的说明！", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
		yield return base.Msg("不用客气...", this.maouKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	/// <summary>
	/// Shows the hit sprite and plays the Slash frames from slashes at 0.02 through base.Anim. It
	/// then fades the slime out over 0.5 s and deactivates it, and OnEnable revives it.
	/// </summary>
	private IEnumerator ClickSlime(GameObject slime)
	{
		Image image = slime.GetComponent<Image>();
		image.sprite = this.attackedSlimeSprite;
		App.instance.PlaySE(App.instance.kendeKiruSE);
		Image slash = slime.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive(true);
		yield return base.Anim(slash, this.slashes, 0.02f);
		slash.gameObject.SetActive(false);
		Sequence seq = DOTween.Sequence();
		seq.Append(image.DOFade(0f, 0.5f));
		yield return base.Seq(seq);
		slime.SetActive(false);
	}

	public void OnClickSlime(GameObject slime)
	{
		base.Novel(this.ClickSlime(slime));
	}

	private IEnumerator ClickCoin(GameObject coin)
	{
		// The coin is hidden before GetItem finishes, so it cannot be clicked a second time while
		// the item is being added.
		coin.gameObject.SetActive(false);
		yield return base.GetItem(this.coinDef);
		// The drag hint is shown only for the first coin picked up after each enable.
		if (!this.dragSetumei)
		{
			yield return base.Msg("物品可以通过点击和拖动来进行使用哦。", this.maouKao, NewNovelScreenMgr.FaceType.Right, true);
			this.dragSetumei = true;
		}
	}

	public void OnClickCoin(GameObject coin)
	{
		base.Novel(this.ClickCoin(coin));
	}

	private IEnumerator ClickMaouSlime()
	{
		yield return base.Msg("你觉得本大爷是普通的史莱姆吗？", this.slime2Kao, NewNovelScreenMgr.FaceType.Right, true);
		yield return new WaitForSeconds(0.2f);
		// The scale tween finishes before the shake and the SE start. The screen shake is not
		// awaited and runs alongside the next message.
		yield return base.Seq(DOTween.Sequence().Append(this.maouSlime.DOScale(Vector3.one, 0.5f)));
		App.instance.PlaySE(App.instance.naguruSE);
		this.GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true).Play();
		yield return base.Msg("白痴！本大爷的真实等级可是超越了魔王的！", this.slime2Kao, NewNovelScreenMgr.FaceType.Right, true);
		yield return this.stageScreenMgr.GoToEnd(Ends.EndType.SLIME_TUYOI, true);
	}

	public void OnClickMaouSlime()
	{
		base.Novel(this.ClickMaouSlime());
	}

	private IEnumerator ClickMarchant()
	{
		// The merchant's demand for money is skipped once the fourth coin has revealed the sword.
		if (!this.showedSword)
		{
			yield return base.Msg("你有钱的话我就把圣剑卖给你。", this.bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return base.Msg("啥？身为勇者的你必须靠这个来打倒魔王？", this.bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return base.Msg("谁管你啦！拿钱来买啊！拿钱来！", this.bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
		}
	}

	public void OnClickMarchant()
	{
		base.Novel(this.ClickMarchant());
	}

	private IEnumerator DropAtMarchant()
	{
		// Nothing happens unless stageScreenMgr accepts a coin by coinDef.itemName. A drop without
		// a coin leaves consumedCoin unchanged.
		if (this.stageScreenMgr.UseItem(this.coinDef.itemName, true))
		{
			this.consumedCoin++;
			// A coin image flashes on the merchant at full alpha, waits 0.25 s, then fades over
			// 0.75 s. The callback disables the top-level filter.
			Globals.SetAlpha(this.marchantCoin, 1f);
			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(0.25f);
			seq.Append(this.marchantCoin.DOFade(0f, 0.75f));
			seq.AppendCallback(delegate()
			{
				this.stageScreenMgr.SetEnabledTopLevelFilter(false);
			});
			// Only the exact fourth coin gives the sword. For example, coins 1 to 3 only play the
			// fade, coin 4 sets showedSword and fades the sword in over 1 s, and a fifth coin
			// would only fade again.
			if (this.consumedCoin == 4)
			{
				this.showedSword = true;
				yield return base.Seq(seq);
				yield return base.Msg("嘿嘿，这样不就好啦？拿好！这把剑是你的了。", this.bukiyaKao, NewNovelScreenMgr.FaceType.Right, true);
				seq = DOTween.Sequence();
				seq.AppendCallback(delegate()
				{
					this.sword.gameObject.SetActive(true);
				});
				seq.Append(this.sword.DOFade(1f, 1f));
				yield return base.Seq(seq);
			}
			else
			{
				yield return base.Seq(seq);
			}
		}
	}

	public void OnDropAtMarchant()
	{
		base.Novel(this.DropAtMarchant());
	}

	[Header("ゲーム用")]
	public ItemDef coinDef;

	[Header("直接代入しないもの")]
	public Sprite normalSlimeSprite;

	public Sprite attackedSlimeSprite;

	public Sprite yuushaKao;

	public Sprite maouKao;

	public Sprite slime1Kao;

	public Sprite slime2Kao;

	public Sprite bukiyaKao;

	public Sprite[] slashes;

	public RectTransform maouSlime;

	/// <summary>
	/// Null until the first OnEnable stores maouSlime's scale.
	/// </summary>
	private Vector3? originalMaouSlimeScale;

	private bool dragSetumei;

	public Image marchantCoin;

	/// <summary>
	/// Coins accepted by the merchant since the last enable.
	/// </summary>
	private int consumedCoin;

	public Image sword;

	private bool showedSword;
}
