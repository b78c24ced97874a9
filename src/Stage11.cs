/*
 * Stage built around guarding a sword. OnStart plays a short intro. ClickMaken opens two levels of
 * choices, read from selectedOptionIndex. Fighting leads to a BlackoutGameOver, and one answer of
 * the persuasion leads to the USO ending. The other answer deactivates maken, grants makenDef and
 * calls StageClear directly at the end of the dialogue. OnEnable re-activates maken so that a
 * replay can pick it up again.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage11 : Stage
{
	public override void OnStart()
	{
		base.Novel(this.Op());
	}

	private void OnEnable()
	{
		// maken is deactivated when the item is granted. Showing it again here is the only reset
		// this stage needs.
		this.maken.SetActive(true);
	}

	private IEnumerator Op()
	{
		yield return base.Msg("这里是藏宝库？", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
		yield return base.Msg("把这么重要的宝库放在入口附近...魔王什么的其实就是个笨蛋吧？", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
	}

	public void OnClickWaiban()
	{
		base.Novel(this.ClickWaiban());
	}

	private IEnumerator ClickWaiban()
	{
		yield return base.Msg("这里是藏宝库...如果你只是个财迷勇者的话现在可以离开这了。", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return base.Msg("毕竟就算你全部拿走了，也没有商人会收这些从魔王城来的有问题的财宝。", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnClickMaken()
	{
		base.Novel(this.ClickMaken());
	}

	private IEnumerator ClickMaken()
	{
		yield return base.Msg("这是魔剑papa's，是魔王为了他的爱子打造的剑...", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return base.Msg("在少爷回到这里之前，守护这把魔剑就是老朽的职责。", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return base.Msg("如果想要带走这把剑的话...就跨过老朽，这魔王骑士团团长——瓦伊凡的尸体吧。", this.waibanKao, NewNovelScreenMgr.FaceType.Right, false);
		yield return base.Options(new string[]
		{
			"战斗",
			"试着说服他"
		});
		base.HideMsgPanel();
		// Option 0 is the fight, which leads to the WAIBAN game over narrated by
		// GameOverWaibanMakeru.
		if (this.selectedOptionIndex == 0)
		{
			yield return base.Msg("虽然我不想对老人出手，但是这是为了正义！很抱歉我现在要战胜你了！", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
			yield return base.BlackoutGameOver(this.stageScreenMgr, Ends.EndType.WAIBAN, this.GameOverWaibanMakeru());
		}
		else
		{
			yield return base.Msg("真是的，你在装什么糊涂啊。", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
			yield return base.Msg("什么？", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return base.Msg("是我啊，是我！", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
			yield return new WaitForSeconds(0.25f);
			yield return base.Msg("不会吧，这个声音....难道是哈德勒少爷？", this.waibanKao, NewNovelScreenMgr.FaceType.Right, false);
			yield return base.Options(new string[]
			{
				"对啊就是我",
				"啥？"
			});
			base.HideMsgPanel();
			if (this.selectedOptionIndex == 0)
			{
				// The shake is started without being awaited, so it plays under the guard's next
				// message.
				DOTween.Sequence().Append(this.GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)).Play();
				yield return base.Msg("雕虫小技也想骗过老朽？！", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return base.Msg("哈德勒其实是老朽那最没用且一直打败仗的部下的名字！！！", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return this.stageScreenMgr.GoToEnd(Ends.EndType.USO, true);
			}
			else
			{
				yield return base.Msg("啥？", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return base.Msg("这个反应...果真是少爷，是凯因少爷回来了...", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return base.Msg("没想到还能与你再次相见...老朽瓦伊凡，今生已无悔恨...", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return base.Msg("当时没有从人类手中保护你，是老朽这一生中唯一，也是最大的失策。", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return base.Msg("是，是这样吗...其实你并不用在意这件事啊。", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return base.Msg("啊，这是多么温柔贴心的话语...", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return base.Msg("如果是少爷你的话一定具有持有这把剑的资格，来吧，带着这把剑去魔王大人身边吧。", this.waibanKao, NewNovelScreenMgr.FaceType.Right, true);
				// The sword object is hidden 0.25 s before GetItem adds makenDef. The scene then
				// cannot offer it twice.
				this.maken.SetActive(false);
				yield return new WaitForSeconds(0.25f);
				yield return base.GetItem(this.makenDef);
				yield return new WaitForSeconds(0.5f);
				yield return base.Msg("勇者，刚才那些话是真的吗？", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return base.Msg("怎么会是真的，肯定都是随机应变来的瞎话啊...", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return base.Msg("不知为何，感觉良心有点过意不去...", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return base.Msg("我也是。", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
				// StageClear is called directly at the end of this dialogue, so no further click
				// is needed to finish.
				this.stageScreenMgr.StageClear();
			}
		}
	}

	/// <summary>
	/// Narration-only coroutine. BlackoutGameOver receives it as the content for the WAIBAN ending,
	/// and its messages have no face.
	/// </summary>
	private IEnumerator GameOverWaibanMakeru()
	{
		yield return base.Msg("虽然勇者与瓦伊凡勇敢的战斗了，但是瓦伊凡的精湛剑术完虐了勇者。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return base.Msg("瓦伊凡他，就好像能猜透勇者的全部行动一般，让勇者毫无还手之力。", null, NewNovelScreenMgr.FaceType.None, true);
	}

	public GameObject maken;

	public ItemDef makenDef;

	public Sprite waibanKao;

	public Sprite yuushaKao;

	public Sprite girlKao;
}
