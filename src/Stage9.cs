/*
 * Runs one stage as dialogue coroutines that click and drop handlers pass to Novel, plus tween
 * sequences that move, fade and shake UI images. Two flags carry state between handlers:
 * DropTakeru sets kenWatashita, and ClickNondakure sets kagamiOmoidashita and also grants the
 * sinjitsunoKagamiDef item that DropSontyou consumes. DropSontyou is the main event, and
 * kenWatashita decides how it ends: a game over if false, StageClear if true. OnEnable clears the
 * flags and restores the positions, sprite and alpha that the event changes, so the stage can be
 * replayed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class Stage9 : Stage {

	public GameObject ken;
	public GameObject orochiEvent;

	public RectTransform orochi;
	public RectTransform eventKushina;
	public RectTransform eventTakeru;


	public ItemDef kenDef;
	/// <summary>
	/// Set only by DropTakeru, after its dialogue; DropSontyou reads it to choose between the
	/// hostage game over and the winning path.
	/// </summary>
	bool kenWatashita = false;
	public ItemDef sinjitsunoKagamiDef;
	/// <summary>
	/// Once true, ClickNondakure plays its hint lines instead of the item-giving dialogue.
	/// </summary>
	bool kagamiOmoidashita = false;

	/// <summary>
	/// Null until the first OnEnable captures the starting value, so null means "not yet captured";
	/// later enables use the value to undo the tweens of DropSontyou, and the winning path also
	/// moves orochi back to this Y.
	/// </summary>
	private float? originalOrochiY;
	private float? originalEventKushinaY;
	private float? originalEventTakeruX;
	/// <summary>
	/// Runs on every enable, so a replay starts from the same state: flags cleared, ken shown and
	/// orochiEvent hidden.
	/// </summary>
	void OnEnable(){
		kenWatashita = false;
		kagamiOmoidashita = false;

		ken.SetActive(true);
		orochiEvent.SetActive(false);
		// On the first enable the current anchored Y is stored; on later enables it is written
		// back and the current X is kept. Example: orochi starts at y = 50 and a tween leaves it
		// at -150; the next enable sets it back to 50 with X unchanged.
		if(originalOrochiY == null){
			originalOrochiY = orochi.anchoredPosition.y;
		}else{
			orochi.anchoredPosition =  new Vector2(orochi.anchoredPosition.x, originalOrochiY.Value);
		}
		if (originalEventKushinaY == null) {
			originalEventKushinaY = eventKushina.anchoredPosition.y;
		} else {
			eventKushina.anchoredPosition = new Vector2(eventKushina.anchoredPosition.x, originalEventKushinaY.Value);
		}
		// eventTakeru is tracked by X because DropSontyou moves it horizontally to local x 0; its
		// Y is left as it is.
		if (originalEventTakeruX == null) {
			originalEventTakeruX = eventTakeru.anchoredPosition.x;
		} else {
			eventTakeru.anchoredPosition = new Vector2(originalEventTakeruX.Value, eventTakeru.anchoredPosition.y);
		}

		// The winning path of DropSontyou fades orochi's image to alpha 0, so full opacity is
		// restored here.
		Globals.SetAlpha (orochi.GetComponent<Image> (), 1.0f);

		// Undoes the sprite swap in DropSontyou, which shows orochiSprite at scale 0.9; the native
		// size is reset before the 0.5 scale is applied.
		sontyou.sprite = sontyouSprite;
		sontyou.SetNativeSize ();
		sontyou.transform.localScale = new Vector3 (0.5f, 0.5f, 1);
	}

	public Sprite sontyouKao;
	public Sprite murabitoKao;
	public Sprite kushinaKao;
	public Sprite takeruKao;
	public Sprite nondakureKao;
	public Sprite orochiKao;
	public Sprite yuushaKao;

	/// <summary>
	/// Frame lists passed to Anim: flashes for the effect over sontyou, slashes for the effect over
	/// orochi.
	/// </summary>
	public Sprite[] flashes;
	public Sprite[] slashes;

	public Image sontyou;
	public Sprite sontyouSprite;
	public Sprite orochiSprite;

	public void OnClickMurabito1(){
		MsgNovel ("这里是大蛇大人的村子...", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}
	public void OnClickMurabito2(){
		MsgNovel ("你是外乡人吗...？恭喜你刚好赶上了这个伟大的时刻。", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}
	public void OnClickMurabito3(){
		MsgNovel ("虽然很悲伤，但是不献上祭品的话，村子就会被大蛇毁灭的...", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}
	public void OnClickMurabito4(){
		MsgNovel ("也不完全是坏事啊，只要献上祭品，村中的作物也会长的又快又好的。", murabitoKao, NewNovelScreenMgr.FaceType.Right);
	}
	public void OnClickSontyou(){
		Novel (ClickSontyou ());
	}
	/// <summary>
	/// The first Msg passes false just before Options, while the later lines pass true. Only one
	/// option is offered, so the same three lines follow whatever is chosen.
	/// </summary>
	IEnumerator ClickSontyou(){
		yield return Msg ("你是勇者吗...来这个村子干什么？", sontyouKao, NewNovelScreenMgr.FaceType.Right, false);
		yield return Options (new string[]{ "别再要什么祭品了" });

		HideMsgPanel ();

		yield return Msg ("我们也不喜欢这样做。", sontyouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("但是如果这个萧条的小村子不献上祭品的话，大蛇就会把这毁灭的", sontyouKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("即便离开了这里面对的也是死亡，你让我们怎么做才好？", sontyouKao, NewNovelScreenMgr.FaceType.Right, true);
	}
	public void OnDropSontyou(){
		Novel (DropSontyou());
	}
	/// <summary>
	/// Stops at once when UseItem returns false for sinjitsunoKagamiDef; nothing else in the scene
	/// changes in that case.
	/// </summary>
	IEnumerator DropSontyou(){
		bool use = stageScreenMgr.UseItem (sinjitsunoKagamiDef.itemName, true);
		if (!use) yield break;

		App.instance.PlaySE (App.instance.kaifukuSE);

		// Shows orochiSprite in place of sontyou at native size and scale 0.9; OnEnable reverses
		// this.
		sontyou.sprite = orochiSprite;
		sontyou.SetNativeSize ();
		sontyou.transform.localScale = new Vector3 (0.9f, 0.9f, 1);
		// Expects a child named Flash with an Image under sontyou; the flash object is active only
		// while Anim runs.
		var flash = sontyou.transform.Find ("Flash").GetComponent<Image> ();
		flash.gameObject.SetActive (true);
		yield return Anim(flash, flashes, 0.04f);
		flash.gameObject.SetActive (false);

		yield return new WaitForSeconds (1f);

		App.instance.PlayBGM (App.instance.sentouBGM);

		// The filter starts as transparent black, fades to opaque in 1 second, activates
		// orochiEvent while the screen is covered, then fades back out in 1 second, so the swap
		// happens out of sight.
		Image filterImage = stageScreenMgr.alphaFilter.GetComponent<Image> ();
		filterImage.color = new Color32 (0, 0, 0, 0);
		filterImage.gameObject.SetActive (true);
		var seq = DOTween.Sequence ();
		seq.Append(filterImage.DOFade (1f, 1f));
		seq.AppendCallback (delegate {
			orochiEvent.SetActive(true);
		});
		seq.Append(filterImage.DOFade (0f, 1f));
		yield return Seq(seq);

		yield return new WaitForSeconds (0.2f);

		yield return Msg ("咕咕咕...可恶的勇者，居然能看破我的真身！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("不过变成这样也已经无所谓啦！我现在就把这个村子全部毁灭掉！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("不会让你那么做的！！", yuushaKao, NewNovelScreenMgr.FaceType.Left,true);
		yield return new WaitForSeconds (0.4f);
		App.instance.PlaySE (App.instance.kendeKiruSE);
		var slash = orochi.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive (true);
		yield return Anim(slash, slashes, 0.02f);
		slash.gameObject.SetActive (false);
		// DOTween shake with a duration of 1 second, strength 20, vibrato 10, randomness 90 and no
		// snapping.
		seq = DOTween.Sequence ().Append(orochi.DOShakePosition (1f, 20f, 10, 90, false));
		yield return Seq(seq);

		yield return new WaitForSeconds (0.5f);

		yield return Msg ("可恶！！好强啊...！！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("不过，你这么做真的好吗，打倒我的话这个村子的农作物都不会生长哦...", orochiKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("你是说用这个吊坠吗？", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);

		yield return Msg ("呜！你什么时候拿到的...！既然这样的话...！！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return new WaitForSeconds (0.5f);

		// The first step, a move of orochi 200 down relative to where it is, is appended before
		// the branch, so it plays on both paths.
		float orochiSabunY = 200;
		seq = DOTween.Sequence ();
		seq.Append (orochi.DOLocalMoveY (-orochiSabunY, 1f).SetRelative ());
		// If the ken item was never given, orochi and eventKushina rise 200 together into a
		// hostage scene that ends in the OROCHI_SIHAI game over. The yield break keeps the winning
		// path from running afterwards.
		if(!kenWatashita){
			seq.Append (orochi.DOLocalMoveY (orochiSabunY, 1f)
				.SetRelative());
			seq.Join (eventKushina.DOLocalMoveY(orochiSabunY, 1f).SetRelative());
			yield return Seq(seq);

			yield return Msg ("呀——！", kushinaKao, NewNovelScreenMgr.FaceType.Left,true);

			yield return Msg ("啊哈哈哈哈哈！现在这个女人是人质啦！乖乖把剑放下！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);

			yield return Msg ("可恶！", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);

			yield return Msg ("反正这个村子接下来也会被毁灭，玖辛奈也会被当成祭品吃掉，你干脆拼个鱼死网破不就好啦？", murabitoKao, NewNovelScreenMgr.FaceType.Right, true);

			yield return Msg ("给我闭嘴！！", takeruKao, NewNovelScreenMgr.FaceType.Left, true);

			yield return Msg ("...对，对不起。", murabitoKao, NewNovelScreenMgr.FaceType.Right, true);

			yield return BlackoutGameOver (stageScreenMgr, Ends.EndType.OROCHI_SIHAI, GameOverHitojichi ());
			yield break;
		}
			// On the winning path the sequence holds only the downward move, so orochi stays 200
			// lower until it is moved back to originalOrochiY.
			yield return Seq(seq);




		// The filter is reused in white for a short flash: 0.25 s wait, sound, 0.25 s fade in, 0.1
		// s hold and 0.5 s fade out, about 1.1 s in all.
		filterImage.color = new Color32 (255, 255, 255, 0);
		filterImage.gameObject.SetActive (true);
		filterImage.color = new Color32 (255, 255, 255, 0);
		seq = DOTween.Sequence ();
		seq.AppendInterval (0.25f);
		seq.AppendCallback (delegate {
			App.instance.PlaySE (App.instance.takeruKakuseiSE);
		});
		seq.Append(filterImage.DOFade (1f, 0.25f));
		seq.AppendInterval (0.1f);
		seq.Append (filterImage.DOFade (0f, 0.5f));
		yield return Seq(seq);

		yield return Msg ("不许伤害我姐姐！", takeruKao, NewNovelScreenMgr.FaceType.Left,true);

		seq = DOTween.Sequence ();
		// Moves eventTakeru to local x 0 over 0.75 s with an InExpo ease, which starts slowly and
		// ends fast; OnEnable restores its X.
		seq.Append (eventTakeru.DOLocalMoveX (0f, 0.75f).SetEase (Ease.InExpo));
		yield return Seq(seq);

		App.instance.PlaySE (App.instance.kendeKiruSE);
		slash = orochi.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive (true);
		yield return Anim(slash, slashes, 0.02f);
		slash.gameObject.SetActive (false);
		seq = DOTween.Sequence ().Append(orochi.DOShakePosition (1f, 20f, 10, 90, false));
		yield return Seq(seq);

		yield return Msg ("伸向玖辛奈的大蛇的触手被小武用手中的发光的剑弹开了！", null, NewNovelScreenMgr.FaceType.None, true);


		seq = DOTween.Sequence ();
		// Moves orochi back to the stored originalOrochiY over 1 second; the cast from the
		// nullable needs OnEnable to have stored a value first.
		seq.Append (orochi.DOLocalMoveY ((float) originalOrochiY, 1f));
		yield return Seq(seq);

		yield return Msg ("你，你这该死的小鬼...！", orochiKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return new WaitForSeconds (0.5f);

		yield return Msg ("到此为止啦...！！", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);

		yield return new WaitForSeconds (0.3f);

		App.instance.PlaySE (App.instance.kendeKiruSE);
		slash = orochi.transform.Find("Slash").GetComponent<Image>();
		slash.gameObject.SetActive (true);
		yield return Anim(slash, slashes, 0.02f);
		slash.gameObject.SetActive (false);
		// The final slash shakes with strength 30 instead of 20.
		seq = DOTween.Sequence ().Append(orochi.DOShakePosition (1f, 30f, 10, 90, false));
		yield return Seq(seq);

		yield return new WaitForSeconds (0.5f);

		yield return Msg ("咕哇啊啊啊啊啊！！！这，这就是人类的爱之绝技吗...", orochiKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("想起来...这个世界给予我爱的人...一个都没有呢...", orochiKao, NewNovelScreenMgr.FaceType.Right, true);

		seq = DOTween.Sequence ();
		// Fades orochi's image to alpha 0; OnEnable later sets it back to 1.
		seq.Append (orochi.GetComponent<Image>().DOFade (0, 1f));
		yield return Seq(seq);

		App.instance.StopBGM ();
		App.instance.PlaySE (App.instance.taositaSE);
		yield return Msg ("大蛇被打倒了！", null, NewNovelScreenMgr.FaceType.None, true);

		yield return new WaitForSeconds (0.6f);

		App.instance.PlayBGM (App.instance.kaiketuBGM);

		yield return new WaitForSeconds (0.5f);

		seq = DOTween.Sequence().JumpTwice(eventKushina);
		yield return Seq (seq);

		yield return Msg ("太谢谢你了，勇者大人！！", kushinaKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("不，如果小武刚才没能阻止大蛇的话，也许现在就...", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);

		yield return Msg ("没错，你真的很懂呢勇者！都是我的功劳哦姐姐！", takeruKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("小武...你真的，是个笨蛋呢...嘿嘿。", kushinaKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("嘛，勇者哥哥也算是努力了一把。", takeruKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("拿什么道谢好呢...对啦，就用这把剑吧！", takeruKao, NewNovelScreenMgr.FaceType.Right, true);

		yield return Msg ("当我想着无论如何也要救姐姐的时候它就突然发光了。", takeruKao, NewNovelScreenMgr.FaceType.Right, true);

		// Reached only on the winning path, after the last line of dialogue.
		stageScreenMgr.StageClear ();
	}

	/// <summary>
	/// Narration passed to BlackoutGameOver for the hostage ending; each line uses a null face and
	/// FaceType.None.
	/// </summary>
	IEnumerator GameOverHitojichi(){
		yield return Msg ("玖辛奈被劫持成人质后，勇者便无计可施，彻底败北了...", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("接着，大蛇再次开始支配村子了。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("大蛇因为暴露了本体，因此毫无顾虑，行动变得更加狂暴，村子里的人都成了它的奴隶。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("然后，就连小武也日夜被大蛇折磨...", null, NewNovelScreenMgr.FaceType.None, true);
	}

	public void OnClickKen(){
		Novel (ClickKen ());
	}
	/// <summary>
	/// Hides ken before granting kenDef, so it cannot be picked up twice until OnEnable shows it
	/// again.
	/// </summary>
	IEnumerator ClickKen(){
		ken.SetActive (false);
		yield return GetItem (kenDef);
	}

	public void OnClickTakeru(){
		Novel (ClickTakeru ());
	}
	IEnumerator ClickTakeru(){
		yield return Msg ("姐姐...！！我绝对不会让你成为祭品的！！", takeruKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("你是勇者吗！？是勇者的话就帮我们打倒大蛇吧！！", takeruKao, NewNovelScreenMgr.FaceType.Right, false);
		yield return Options (new string[]{ "是","否" });
		HideMsgPanel ();
		// The first option leads to the METUBOU game over; any other choice just ends the
		// dialogue.
		if (selectedOptionIndex == 0) {
			yield return BlackoutGameOver (stageScreenMgr, Ends.EndType.METUBOU, GameOverTakeruYes ());
			yield break;
		}
	}
	IEnumerator GameOverTakeruYes(){
		yield return Msg ("你听了小武的愿望后，便完美击退了为吃祭品而现身的八岐大蛇。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("然而，大蛇死后村中的作物完全不生长，玖辛奈被村人们迁怒，当成奴隶卖到了贵族家去了。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("而拼死反抗阻止姐姐被带走的小武最后也...", null, NewNovelScreenMgr.FaceType.None, true);

		yield return Msg ("然而，卖掉玖辛奈的钱只能应付一时，结果村子最后还是毁灭了。", null, NewNovelScreenMgr.FaceType.None, true);
		yield return Msg ("据说，村人们在临终前还在不停的念叨着对勇者的怨恨。", null, NewNovelScreenMgr.FaceType.None, true);
	}
	public void OnDropTakeru(){
		Novel (DropTakeru());
	}
	/// <summary>
	/// Returns at once if the item was already given, so UseItem is not called a second time for
	/// kenDef.
	/// </summary>
	IEnumerator DropTakeru(){
		if (kenWatashita)
			yield break;

		bool use = stageScreenMgr.UseItem (kenDef.itemName, true);
		if (!use) yield break;
	
		yield return Msg ("这，这是什么？", takeruKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("想要保护姐姐的话完全交给别人可不好哦，你也要战斗。", yuushaKao, NewNovelScreenMgr.FaceType.Left, true);
		yield return Msg ("明明你是勇者...还要让小孩子来战斗吗！", takeruKao, NewNovelScreenMgr.FaceType.Right, true);

		// Set only after the three lines finish, so DropSontyou sees the item as given only once
		// this dialogue is complete.
		kenWatashita = true;
	}

	public void OnClickKushina(){
		Novel (ClickKushina ());
	}
	IEnumerator ClickKushina(){
		yield return Msg ("虽然很害怕，但如果是为了村子的大家的话...", kushinaKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("不过我放心不下，留我唯一的弟弟小武孤独的活在这个世界..", kushinaKao, NewNovelScreenMgr.FaceType.Right, true);
	}

	public void OnClickNondakure(){
		Novel (ClickNondakure ());
	}
	IEnumerator ClickNondakure(){
		// After the first visit the item is not granted again; only the hint lines play.
		if (kagamiOmoidashita) {
			yield return Msg ("什么？你不打算还给我吗？...咕...求你了还给我吧...", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("啊，对了，给你个好的情报吧。好像有个能吸收大地营养的吊坠在这村子的某处。", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield return Msg ("只要破坏那个的话村中的土地就能恢复生气了。", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
			yield break;
		}

		yield return Msg ("啊啊啊！！你在这啊！可算找到你了！", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
		
		yield return Msg ("把我前几天给你的镜子还给我！！！那似乎是非常贵重的东西啊！！", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("那东西记载在世界秘宝名单中呢！！是个能让变成人形的妖怪现出真身的镜子啊！", nondakureKao, NewNovelScreenMgr.FaceType.Right, true);
		yield return Msg ("勇者想起了自己还带着这[真实之镜]！！", nondakureKao, NewNovelScreenMgr.FaceType.None, true);
		yield return GetItem (sinjitsunoKagamiDef);

		// Set after GetItem returns, which sends later clicks to the branch above.
		kagamiOmoidashita = true;
	}
}
