/*
 * Stage built around a guard that blocks the way and a female knight who can be taken as an item.
 * ClickOnnaKishi either ends the run through BlackoutGameOver or deactivates onnnaKishi and grants
 * onnnaKishidef. Dropping that item on the guard opens nested choices, read from the inherited
 * selectedOptionIndex after each base.Options. Two of those choices lead to endings. The third
 * plays a slash barrage, removes the guard and sets monbanTaoshita. OnClickMon then clears the
 * stage, and OnEnable resets all of this for a replay.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stage10 : Stage
{
	private void OnEnable()
	{
		// Undoes what the winning branch and the item pickup change: the knight is shown again,
		// the guard is visible at full alpha, and the gate is locked.
		this.onnnaKishi.SetActive(true);
		this.monban.gameObject.SetActive(true);
		Globals.SetAlpha(this.monban.GetComponent<Image>(), 1f);
		this.monbanTaoshita = false;
	}

	public void OnClickMonban()
	{
		base.Novel(this.ClickMonban());
	}

	private IEnumerator ClickMonban()
	{
		yield return base.Msg("不会让你们过去的哦...？", this.monbanKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnDropMonban()
	{
		base.Novel(this.DropMonban());
	}

	private IEnumerator DropMonban()
	{
		// The coroutine does nothing unless the item named by onnnaKishidef is used. Each branch
		// below either ends the run or defeats the guard.
		if (this.stageScreenMgr.UseItem(this.onnnaKishidef.itemName, false))
		{
			yield return base.Options(new string[]
			{
				"让女骑士与门卫决斗",
				"让女骑士使用美人计"
			});
			// selectedOptionIndex holds the index of the option chosen in the last base.Options
			// call: 0 picks the duel, which leads to the kUKKORO ending.
			if (this.selectedOptionIndex == 0)
			{
				yield return new WaitForSeconds(0.25f);
				yield return base.Msg("接招！淫荡之锤！", this.monbanKao, NewNovelScreenMgr.FaceType.Right, true);
				App.instance.PlaySE(App.instance.naguruSE);
				yield return base.Seq(DOTween.Sequence().Append(this.GetComponent<RectTransform>().DOShakePosition(1f, 30f, 10, 90f, false, true)));
				yield return base.Msg("咕！这家伙明明长着一副笨蛋脸却如此强大！！", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return base.Msg("嘻嘻嘻嘻，输了的一方接下来会怎样你知道的吧。", this.monbanKao, NewNovelScreenMgr.FaceType.Right, true);
				yield return base.Msg("是“杀了我吧”play吗（h漫女骑士被抓都会在被咳咳前说杀了我吧）！？", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
				yield return this.stageScreenMgr.GoToEnd(Ends.EndType.kUKKORO, true);
			}
			else
			{
				yield return base.Msg("什么！？为什么我非要做这个...！！", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
				// The last argument is false for the message just before a choice, and
				// HideMsgPanel runs once the choice is made. The same pattern is used before each
				// Options call here.
				yield return base.Msg("可恶！勇者你给我记住啦！打倒魔王后一定要给我负起责任啊！", this.girlKao, NewNovelScreenMgr.FaceType.Left, false);
				yield return base.Options(new string[]
				{
					"知道了",
					"我有着打倒魔王后就和公主大人结婚的约定"
				});
				base.HideMsgPanel();
				if (this.selectedOptionIndex == 0)
				{
					yield return base.Msg("咕，如果是为了两个人幸福的未来的话...！", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
					yield return base.Msg("来吧，门卫，随你干个爽吧！", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
					yield return base.Msg("那啥，俺啊...其实相比较而言，更喜欢勇者大人！", this.monbanKao, NewNovelScreenMgr.FaceType.Right, true);
					yield return base.Msg("啊啊啊啊！！！我得赶紧跑！！", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
					yield return this.stageScreenMgr.GoToEnd(Ends.EndType.MONBAN_KONOMI, true);
				}
				else
				{
					yield return base.Msg("是这样啊...不，请别在意我。", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
					yield return base.Msg("呜哦哦哦哦哦看招！！剩女骑士之击！！", this.girlKao, NewNovelScreenMgr.FaceType.Left, true);
					yield return new WaitForSeconds(0.4f);
					// Two shakes on the guard are chained: 1.5 s, then 0.5 s. They run while the
					// slash loops below play.
					Sequence seq = DOTween.Sequence();
					seq.Append(this.monban.DOShakePosition(1.5f, 50f, 10, 90f, false, false)).Play();
					seq.Append(this.monban.DOShakePosition(0.5f, 50f, 10, 90f, false, true)).Play();
					// Four passes sweep slashRoot's children forward, backward, forward and
					// backward. Each Slash starts without being awaited, 0.04 s apart. With 5
					// children that is 20 slashes started over 0.8 s, with several overlapping.
					for (int i = 0; i < this.slashRoot.childCount; i++)
					{
						Image slash = this.slashRoot.GetChild(i).GetComponent<Image>();
						base.StartCoroutine(this.Slash(slash));
						yield return new WaitForSeconds(0.04f);
					}
					for (int i = this.slashRoot.childCount - 1; i >= 0; i--)
					{
						Image slash = this.slashRoot.GetChild(i).GetComponent<Image>();
						base.StartCoroutine(this.Slash(slash));
						yield return new WaitForSeconds(0.04f);
					}
					for (int i = 0; i < this.slashRoot.childCount; i++)
					{
						Image slash = this.slashRoot.GetChild(i).GetComponent<Image>();
						base.StartCoroutine(this.Slash(slash));
						yield return new WaitForSeconds(0.04f);
					}
					for (int i = this.slashRoot.childCount - 1; i >= 0; i--)
					{
						Image slash = this.slashRoot.GetChild(i).GetComponent<Image>();
						base.StartCoroutine(this.Slash(slash));
						yield return new WaitForSeconds(0.04f);
					}
					// Gives the last slash coroutines time to finish before the guard reacts.
					yield return new WaitForSeconds(1f);
					yield return base.Msg("哇哦哦哦哦哦哦...被干掉了...", this.monbanKao, NewNovelScreenMgr.FaceType.Right, true);
					seq = DOTween.Sequence();
					seq.Append(this.monban.GetComponent<Image>().DOFade(0f, 1f));
					// The guard is deactivated only after its 1 s fade completes, so it disappears
					// without a jump.
					seq.AppendCallback(delegate()
					{
						this.monban.gameObject.SetActive(false);
					});
					yield return base.Seq(seq);
					// The BGM stops during the victory SE and message. hanyouBGM then starts 0.5 s
					// later.
					App.instance.StopBGM();
					App.instance.PlaySE(App.instance.taositaSE);
					yield return base.Msg("成功打倒了门卫！", null, NewNovelScreenMgr.FaceType.None, true);
					yield return new WaitForSeconds(0.5f);
					App.instance.PlayBGM(App.instance.hanyouBGM);
					yield return base.Msg("女骑士好厉害啊。", this.yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
					yield return base.Msg("对我而言小事一桩啦。", this.girlKao, NewNovelScreenMgr.FaceType.Right, true);
					// Setting this last means OnClickMon does nothing until the whole victory
					// dialogue has played.
					this.monbanTaoshita = true;
				}
			}
		}
	}

	/// <summary>
	/// Shows one slash image, plays the sword SE, runs slashSprites through base.Anim at 0.02 and
	/// hides the image again. The image can therefore be reused on the next pass.
	/// </summary>
	private IEnumerator Slash(Image slash)
	{
		slash.gameObject.SetActive(true);
		App.instance.PlaySE(App.instance.kendeKiruSE);
		yield return base.Anim(slash, this.slashSprites, 0.02f);
		slash.gameObject.SetActive(false);
	}

	public void OnClickOnnaKishi()
	{
		base.Novel(this.ClickOnnaKishi());
	}

	private IEnumerator ClickOnnaKishi()
	{
		yield return base.Msg("勇者...！你也终于到达了这里啊。", this.girlKao, NewNovelScreenMgr.FaceType.Right, false);
		yield return base.Options(new string[]
		{
			"你为什么会在这？",
			"请与我结婚吧"
		});
		base.HideMsgPanel();
		if (this.selectedOptionIndex == 1)
		{
			yield return base.Msg("什、什么...？", this.girlKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return base.Msg("没，没想到勇者居然会中意我...", this.girlKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return base.Msg("虽然我没有过人之处，但是今后也请多多指教了。", this.girlKao, NewNovelScreenMgr.FaceType.Right, true);
			// GameOverKekkon is passed as the narration coroutine for the MONBAN_KEKKON game over.
			yield return base.BlackoutGameOver(this.stageScreenMgr, Ends.EndType.MONBAN_KEKKON, this.GameOverKekkon());
		}
		else
		{
			yield return base.Msg("我来这的目的也是讨伐魔王！勇者啊，由我来助你一臂之力吧！！", this.girlKao, NewNovelScreenMgr.FaceType.Right, true);
			// Hiding the knight before GetItem means she cannot be clicked again while she is held
			// as onnnaKishidef.
			this.onnnaKishi.SetActive(false);
			yield return base.GetItem(this.onnnaKishidef);
		}
	}

	private IEnumerator GameOverKekkon()
	{
		yield return base.Msg("勇者与女骑士结婚过上了幸福的生活。", null, NewNovelScreenMgr.FaceType.None, true);
	}

	/// <summary>
	/// StageClear is reached only after the guard is defeated in DropMonban. Before that the click
	/// is ignored.
	/// </summary>
	public void OnClickMon()
	{
		if (!this.monbanTaoshita)
		{
			return;
		}
		this.stageScreenMgr.StageClear();
	}

	public GameObject onnnaKishi;

	public RectTransform monban;

	public ItemDef onnnaKishidef;

	/// <summary>
	/// Gate flag: false on each enable, and set true only at the end of the winning DropMonban
	/// branch.
	/// </summary>
	private bool monbanTaoshita;

	public Sprite monbanKao;

	public Sprite girlKao;

	public Sprite yuushaKao;

	public Sprite[] slashSprites;

	public RectTransform slashRoot;
}
