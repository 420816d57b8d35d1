/*
 * Animates one coin or diamond icon in two tweened hops, first to a local offset and then to a
 * target position. On arrival it raises eventDiamondIncrease with its amount, reports to
 * MoneyAnimMgr and destroys its GameObject. setInitData fills the target and amount before
 * starting, while setBirthData starts the animation with whatever endPos and increaseNum already
 * hold.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class DiamondCreateCtrl : MonoBehaviour {
    //钻石和金币图片
    public Sprite spriteGold;
    public Sprite spriteDiamond;
    //从起始位置弹到固定的位置
    Vector3 endPos;
    //金币或者钻石的数量
	UInt64 increaseNum=0;

	void Start () {
	
	}

    public void setInitData(Vector3 destPos,UInt64 addNum,Vector3 dir,int iconType)
    {
        endPos = destPos;
        increaseNum = addNum;
        gameObject.SetActive(true);
        // Only iconType 1 switches to the gold sprite; any other value keeps the Image's current
        // sprite.
        if (iconType == 1)
        {
            gameObject.GetComponent<Image>().sprite = spriteGold;
        }
        StartCoroutine(startProcessAnim(dir));

    }

    public void setBirthData(Vector3 dir)
    {
        StartCoroutine(startProcessAnim(dir));
    }

    IEnumerator startProcessAnim(Vector3 dir)
    {
       RectTransform _rect = this.transform as RectTransform;
       // Killing existing tweens first keeps an earlier animation from fighting this one when it
       // is restarted.
       DG.Tweening.ShortcutExtensions.DOKill(_rect,false);
        //第一次跳到一个随机的位置

        float _duration = UnityEngine.Random.Range(0.08f, 0.1f);
        DG.Tweening.Tweener _hopTween = this.transform.DOLocalMove(dir, _duration);
        _hopTween.SetEase(DG.Tweening.Ease.Linear);
        // The wait is the hop length plus half a second of rest before the icon flies on.
        yield return new WaitForSeconds(_duration+0.5f);

        //从随机位置跳向金币或钻石图标处
        Vector3 _startPos=this.transform.localPosition;

        // Duration grows with the remaining distance, measured against endPos's own distance from
        // the local origin. E.g. endPos of length 100 and a start 50 away gives 0.2 + 0.3*50/100 =
        // 0.35 s.
        _duration = 0.2f + 0.3f * (endPos - _startPos).magnitude / endPos.magnitude;
        DG.Tweening.ShortcutExtensions.DOKill(this.transform, false);
        DG.Tweening.Tweener _flyTween=this.transform.DOLocalMove(endPos,_duration);
        _flyTween.SetEase(DG.Tweening.Ease.Linear);
        _flyTween.OnComplete(delegate()
            {
                //调用获得钻石或者金币的功能
                KBEngine.Event.fireOut("eventDiamondIncrease", this.increaseNum);
                MoneyAnimMgr.Instance.addDestoryNum();
                GameObject.Destroy(this.gameObject);
            });


    }


}
