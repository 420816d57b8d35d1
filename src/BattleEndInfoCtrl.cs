/*
 * Shows the end-of-match panel. On the "gameEnd" event it reveals a win or lose banner, then the
 * medal and star row for the score read at Start, then animates a gain or loss toward the score
 * later delivered through "onRefresPlayerScore". It ends by showing the Continue button, which
 * fires "exitGame". The reveal is one coroutine chain paced by the public delays A to I, and medal
 * and row selection all read medalScoreList as consecutive threshold pairs. delayShowStartBtnTime
 * collects effect delays for the button, and changeLevel records whether the score crossed into
 * another medal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using KBEngine;
using UnityEngine.Events;
using DG.Tweening;

public class BattleEndInfoCtrl : MonoBehaviour {

	/// <summary>
	/// Seconds before the win or lose banner; A, B and C are also summed at Start into the default
	/// button delay.
	/// </summary>
	public float A;
	/// <summary>
	/// Seconds between the banner and the medal.
	/// </summary>
	public float B = 1f;
	/// <summary>
	/// Seconds before the star row, and again before the new medal's stars during a medal change.
	/// </summary>
	public float C = 1f;
	/// <summary>
	/// Seconds before the star effect on a rise.
	/// </summary>
	public float D = 0.5f;
	/// <summary>
	/// Seconds before each star step of a drop.
	/// </summary>
	public float E = 1f;
	/// <summary>
	/// Seconds before the medal swap.
	/// </summary>
	public float G = 1f;
	/// <summary>
	/// Seconds between the two setNewMedalAni calls.
	/// </summary>
	public float H = 1f;
	/// <summary>
	/// Extra seconds added to the final wait before the Continue button.
	/// </summary>
	public float I = 1f;

	/// <summary>
	/// Index 0 marks a star step the score has reached, index 1 one it has not.
	/// </summary>
	public List <Sprite>starList = new List<Sprite>();
	public List <Sprite>medalList = new List<Sprite>();
	/// <summary>
	/// Thresholds read in pairs: indices 2k and 2k+1 bound medal k and its star row "Star_N", with
	/// N = upper minus lower plus one. The searches take the highest index whose threshold the
	/// score reaches, which assumes ascending order. An even index reads the entry after it, so the
	/// list needs complete pairs.
	/// </summary>
	public List <int>medalScoreList = new List<int>();


	Image winImg;
	Image loseImg;
	Image rankBgImg;
	Image rankIconImg;
	Button againBtn;

	BattleEndUIAnimator animator;



	/// <summary>
	/// Score read at Start; the banner, medal and old-star displays use it, and the effect compares
	/// curScore against it.
	/// </summary>
	uint lastScore;


	/// <summary>
	/// Wait before the Continue button. It starts as A+B+C, and each effect coroutine adds its
	/// delay before its first yield.
	/// </summary>
	float delayShowStartBtnTime = 0f;
	/// <summary>
	/// Set when the new score lies in a different medal than lastScore. It decides whether the
	/// button keeps the accumulated wait and whether stars are cleared after a rise.
	/// </summary>
	bool changeLevel = false;


	/// <summary>
	/// Latest score for the local entity; stays 0 if that event never arrives.
	/// </summary>
	uint curScore;


	// Use this for initialization
	void Start () {

		// The panel stays hidden until gameEnd activates it, while the rest of Start still runs.
		gameObject.SetActive (false);

		winImg = transform.FindChild ("Win_BG").GetComponent <Image>();
		loseImg = transform.FindChild ("Lose_BG").GetComponent <Image>();

		rankBgImg = transform.FindChild ("Rank_BG").GetComponent <Image>();
		

		rankIconImg = transform.FindChild ("Rank_Icon").GetComponent <Image>();
			
		againBtn = transform.FindChild ("Continue").GetComponent <Button>();
		againBtn.onClick.AddListener(onAgainGame);

		animator = transform.GetComponent<BattleEndUIAnimator> ();

	
		delayShowStartBtnTime += A;
		delayShowStartBtnTime += B;
		delayShowStartBtnTime += C;

		// Leaves only BG visible so each part can be switched on in sequence.
		hideChild ();

		lastScore = (uint)KBEngineApp.app.player ().getDefinedProperty ("playerScore");


		// The event names match the public methods that receive them; OnDestroy removes the
		// registrations.
		KBEngine.Event.registerOut ("gameEnd",this,"gameEnd");
		KBEngine.Event.registerOut ("onRefresPlayerScore",this,"onRefresPlayerScore");
	}

	void hideChild()
	{
		for (int i = 0; i < transform.childCount; ++i) {

			Transform child = transform.GetChild (i);

			if (child == null) {
				continue;
			}

			bool active = false;

			if (child.gameObject.name == "BG") {
				active = true;
			}

			child.gameObject.SetActive (active);
		}
	}




	#region unity事件
	void OnDestroy()
	{
		KBEngine.Event.deregisterOut(this);
	}

	#endregion

	#region 按钮事件
	void onAgainGame()
	{
		KBEngine.Event.fireIn ("exitGame");
	}


	#endregion

	#region C#事件
	public void gameEnd(byte isWin)
	{
		// Any nonzero byte counts as a win.
		if (isWin == 0) {
			OnGameEnd (false);
		} else {
			OnGameEnd (true);
		}
	}

	private void OnGameEnd(bool isWin) {

		gameObject.SetActive(true);

		StartCoroutine (showBattleScoreInfo (isWin));
	

	}


	/// <summary>
	/// Runs the reveal in order: banner after A, medal after B, star row after C, then the gain or
	/// loss effect. Effect coroutines run up to their first yield inside showMedalEffect, so their
	/// delays are already in delayShowStartBtnTime when the final wait is built. Later additions do
	/// not move the button.
	/// </summary>
	IEnumerator showBattleScoreInfo(bool isWin)
	{
		yield return new WaitForSeconds (A);

		showWin (isWin);

		yield return new WaitForSeconds (B);

		showMedal (lastScore);


		yield return new WaitForSeconds (C);

		showRankStar (lastScore);


		showMedalEffect ();


		if (!changeLevel) {

			delayShowStartBtnTime = 0.5f;
		}


		yield return new WaitForSeconds (delayShowStartBtnTime + I);
		showStartBtn ();

	}

	void showWin(bool isWin)
	{
		if (isWin) {
			winImg.gameObject.SetActive (true);
		} else {
			loseImg.gameObject.SetActive (true);
		}
	}

	void showMedal(uint score)
	{
		rankBgImg.gameObject.SetActive (true);
		rankIconImg.gameObject.SetActive (true);

		Sprite sprite = getMedalSprite (score);

		if (sprite != null) {
			rankIconImg.sprite = sprite;
		}


	}

	/// <summary>
	/// With thresholds {0,2,3,6}, score 4 fails 6 at index 3 and passes 3 at index 2, giving medal
	/// 2/2 = 1. A score below every threshold from index 1 up stops at index 0, giving medal 0.
	/// </summary>
	Sprite  getMedalSprite(uint score)
	{
		int i = medalScoreList.Count - 1;

		for (; i > 0; --i) {
			
			if (score >= medalScoreList [i]) {
				break;
			}
		}

		return medalList [i/2];
	}
		

	/// <summary>
	/// Returns the lower (start true) or upper bound of the pair holding the found index. With
	/// {0,2,3,6}, score 4 stops at even index 2, so the pair is 3 and 6; score 2 stops at odd index
	/// 1, giving 0 and 2.
	/// </summary>
	int getScoreSection(uint score,bool start)
	{
		int i = medalScoreList.Count - 1;

		for (; i > 0; --i) {

			if (score >= medalScoreList [i]) {
				break;
			}
		}

		int startScore = 0;
		int endScore = 0;

		int parity = i % 2;

		if (parity == 0) {

			startScore = medalScoreList [i];
			endScore = medalScoreList [i+1];

		} else {

			startScore = medalScoreList [i-1];
			endScore = medalScoreList [i];
		}

		if (start) {
			return startScore;
		}

		return endScore;
	}




	/// <summary>
	/// Picks the row "Star_N" from the pair's size and sets one sprite per integer step. For pair
	/// 3..6 and score 4, children 1 and 2 get starList[0], and children 3 and 4 get starList[1].
	/// </summary>
	void showRankStar(uint score)
	{

		int startScore = getScoreSection (score, true);
		int endScore = getScoreSection (score, false);

		int starCount = endScore - startScore + 1;

	
		string path = "Star_" + starCount;

		GameObject parentObj = transform.FindChild (path).gameObject;

		if (parentObj != null) {
			parentObj.SetActive (true);

			Sprite playSprite = null;


			int childIndex = 1;
			for (int i = startScore; i <= endScore; ++i) {

				if (score >= i) {
					playSprite = starList [0];
				} else {
					playSprite = starList [1];
				}


				string childPath = path + "/" + childIndex + "/Image";

				Image img = transform.FindChild (childPath).GetComponent <Image> ();

				if (img != null && playSprite != null){
					img.sprite = playSprite;
				}

				childIndex += 1;
			}


		}
	}


	/// <summary>
	/// Returns the 1-based star child for the score's own step, capped at the last star. Pair 3..6
	/// gives 1 for score 3, 2 for score 4, and 4 for score 6.
	/// </summary>
	int getLightStarIndex(uint score)
	{
		int startScore = getScoreSection (score, true);
		int endScore = getScoreSection (score, false);

		int childIndex = 1;
		for (int i = startScore; i < endScore; ++i) {

			if (score <= i) {
				break;
			}

			childIndex += 1;
		}

		return childIndex;


	}



	/// <summary>
	/// A drop (curScore below lastScore) passes downStar true. Within one medal only the star
	/// effect plays. Across medals, changeLevel is set before the coroutine starts, so
	/// showBattleScoreInfo sees it as soon as this returns.
	/// </summary>
	void showMedalEffect()
	{

		uint newScore = curScore;

		if (newScore == lastScore) {
			return;
		}

		int oldMedalLevel = getMedalLevel (lastScore);
		int newMedalLevel = getMedalLevel (newScore);


		if (newScore < lastScore) {

			if (oldMedalLevel == newMedalLevel) {
				StartCoroutine (delayShowStarEffect (newScore ,true));
			} else {

				changeLevel = true;
				StartCoroutine (delayShowMedalLevelEffect (newScore,true));
			}
		} else {
			if (oldMedalLevel == newMedalLevel) {
				StartCoroutine (delayShowStarEffect (newScore,false));

			} else {

				changeLevel = true;
				StartCoroutine (delayShowMedalLevelEffect (newScore,false));
			}
		}



	}

	/// <summary>
	/// On a drop, after E it first unsets the old score's star and marks it with Star_remove. After
	/// G it swaps medals.
	/// </summary>
	IEnumerator delayShowMedalLevelEffect (uint score, bool downStar)
	{

		if (downStar){

			delayShowStartBtnTime += E;
			yield return new WaitForSeconds (E);

			refreshStar (score,downStar);

			showStarEffect (score,downStar);

		
		}

		delayShowStartBtnTime += G;
		yield return new WaitForSeconds (G);

		showMedalLevelEffect (score,downStar);

	}

	/// <summary>
	/// Places the Star_add or Star_remove marker over the changed star. On a drop the star and row
	/// come from lastScore, otherwise from the new score. x comes from the star child's anchored
	/// position and y from its row's.
	/// </summary>
	void showStarEffect(uint score, bool downStar)
	{
		
		int childIndex = 0;



		if (downStar) {
			childIndex = getLightStarIndex (lastScore);
		} else {
			childIndex = getLightStarIndex (score);
		}

		int startScore = getScoreSection (score, true);
		int endScore = getScoreSection (score, false);



		int starCount = endScore - startScore + 1;


		if (downStar) {

			startScore = getScoreSection (lastScore, true);
			endScore = getScoreSection (lastScore, false);

			starCount = endScore - startScore + 1;
		}

		string parentPath = "Star_" + starCount;

		string childPath = parentPath + "/" + childIndex;


		RectTransform rectTransChild = transform.FindChild (childPath).GetComponent<RectTransform> ();

		RectTransform rectTransFadeStar = null;


	

		if (downStar) {
			rectTransFadeStar = transform.FindChild ("Star_remove").GetComponent<RectTransform> ();
		} else {
			rectTransFadeStar = transform.FindChild ("Star_add").GetComponent<RectTransform> ();
		}
			
		rectTransFadeStar.gameObject.SetActive (true);

		Vector2 posFadeStar = rectTransChild.anchoredPosition;
		posFadeStar.y = transform.FindChild (parentPath).GetComponent<RectTransform> ().anchoredPosition.y;


		rectTransFadeStar.anchoredPosition = posFadeStar;

	}



	/// <summary>
	/// Plays the animator's old-medal animation and hides lastScore's row, then shows
	/// Rank_Icon_new.
	/// </summary>
	void showMedalLevelEffect(uint score, bool downStar)
	{

		animator.setOldMedalAni (downStar);

		hideOldStar (lastScore);

		Image newMedalImg = transform.FindChild ("Rank_Icon_new").GetComponent <Image>();
		newMedalImg.gameObject.SetActive (true);


		animator.setNewMedalAni(downStar);

		Sprite sprite = getMedalSprite (score);


		// The new medal sprite goes on "Rank_Icon_new".
		newMedalImg.sprite = sprite;

		StartCoroutine (delayPlayNewMedalAni (score,downStar));




	}

	/// <summary>
	/// After H, calls setNewMedalAni a second time; on a rise it also shows Levelup_Effect.
	/// </summary>
	IEnumerator delayPlayNewMedalAni(uint score, bool downStar)
	{

		delayShowStartBtnTime += H;
		yield return new WaitForSeconds (H);

		animator.setNewMedalAni(downStar);


		if (!downStar) {
			Image img = transform.FindChild ("Levelup_Effect").GetComponent <Image> ();
			img.gameObject.SetActive (true);
		}

		StartCoroutine (delayShowMedal (score,downStar));
	}

	/// <summary>
	/// Reached only through a medal change, so changeLevel is set here. A rise clears the new row
	/// with removeStar and a drop fills it with showStar; both then pass to delayShowStarEffect.
	/// </summary>
	IEnumerator delayShowMedal(uint score, bool downStar) {

		delayShowStartBtnTime += C;
		yield return new WaitForSeconds (C);

		if (!downStar && changeLevel) {

			removeStar (score);

		} else {
			showStar (score, downStar);
		}

		StartCoroutine (delayShowStarEffect (score,downStar));
	}

	/// <summary>
	/// Shows the new score's row with every star set to starList[1].
	/// </summary>
	void removeStar(uint score)
	{
		int startScore = getScoreSection (score, true);
		int endScore = getScoreSection (score, false);

		int starCount = endScore - startScore + 1;

		string path = "Star_" + starCount;
		GameObject parentObj = transform.FindChild (path).gameObject;
		parentObj.SetActive (true);

		for (int i = 1; i <= starCount; ++i) {

			string childPath = path + "/" + i + "/Image";

			Image img = transform.FindChild (childPath).GetComponent <Image> ();

			if (img != null){
				img.sprite = starList[1];
			}
		}
	}


	void hideOldStar(uint score)
	{
		int startScore = getScoreSection (score, true);
		int endScore = getScoreSection (score, false);

		int starCount = endScore - startScore + 1;

		string path = "Star_" + starCount;
		GameObject parentObj = transform.FindChild (path).gameObject;
		parentObj.SetActive (false);
	}


	/// <summary>
	/// Changes one star. On a drop, lastScore's star in lastScore's row gets starList[1]; on a
	/// rise, the new score's star gets starList[0].
	/// </summary>
	void refreshStar(uint score, bool downStar)
	{
		uint starScore = score;

		if (downStar) {
			starScore = lastScore;
		}

		int childIndex = getLightStarIndex (starScore);

		int startScore = getScoreSection (starScore, true);
		int endScore = getScoreSection (starScore, false);
		int starCount = endScore - startScore + 1;

		string parentPath = "Star_" + starCount;

		string childPath = parentPath + "/" + childIndex;

		Image img = transform.FindChild (childPath + "/Image").GetComponent <Image> ();


		if (downStar) {
			img.sprite = starList[1];
		} else {
			img.sprite = starList[0];
		}

	}

	/// <summary>
	/// Shows the score's row. A drop sets every star to starList[0]; otherwise only the first star
	/// gets starList[0].
	/// </summary>
	void showStar(uint score,bool downStar)
	{
		int startScore = getScoreSection (score, true);
		int endScore = getScoreSection (score, false);

		int starCount = endScore - startScore + 1;

		string path = "Star_" + starCount;
		GameObject parentObj = transform.FindChild (path).gameObject;
		parentObj.SetActive (true);

		for (int i = 1; i <= starCount; ++i) {

			string childPath = path + "/" + i + "/Image";

			Image img = transform.FindChild (childPath).GetComponent <Image> ();

			if (img != null) {
				if (downStar || i == 1) {
					img.sprite = starList [0];
				} else {
					img.sprite = starList [1];
				}

			}
		}
	}

	/// <summary>
	/// Waits E on a drop or D on a rise, then updates the one changed star and places its marker.
	/// </summary>
	IEnumerator delayShowStarEffect(uint score, bool downStar)
	{



		if (downStar) {
			delayShowStartBtnTime += E;
			yield return new WaitForSeconds (E);
		} else {
			delayShowStartBtnTime += D;
			yield return new WaitForSeconds (D);
		}

		refreshStar (score,downStar);


		// A rise into a new medal keeps removeStar's unlit row with the reached star just lit.
		if (changeLevel && downStar) {
			showStar (score, downStar);
		}
		showStarEffect (score, downStar);
	}

	/// <summary>
	/// Same index search as getMedalSprite, returning the medal number for comparing two scores.
	/// With {0,2,3,6}, scores 1 and 2 give 0 and score 3 gives 1.
	/// </summary>
	int getMedalLevel(uint score)
	{

		int i = medalScoreList.Count - 1;

		for (; i > 0; --i) {

			if (score >= medalScoreList [i]) {
				break;
			}
		}

		return i/2;
	}



	void showStartBtn()
	{
		againBtn.gameObject.SetActive (true);
		transform.FindChild ("Continue_text").gameObject.SetActive (true);
	}



	public void onRefresPlayerScore(uint id, uint score)
	{

		// Scores for other entities are ignored.
		if (id == KBEngineApp.app.entity_id) {
			curScore = score;
		}

	}


	#endregion
	void Update()
	{

	}
}
