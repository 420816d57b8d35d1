/*
 * Plays a burst of flying currency icons: setAnimData loads the icon prefab and starts a
 * coroutine. The coroutine splits the total into a few amounts, spawns one icon per amount in a
 * rough ring around the start point, and hands each icon its amount and destination. A shared
 * counter grows by the number of icons spawned and shrinks with each addDestoryNum call. When it
 * reaches zero, the finish callback runs and "eventDiamondUpdate" is fired. The static Instance is
 * set only in Start, so it is null before then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoneyAnimMgr : MonoBehaviour
{
    private static MoneyAnimMgr m_instance = null;

    public static MoneyAnimMgr Instance
    {
        get
        {
            return m_instance;
        }
    }

    private void Start()
    {
        m_instance = this;
    }

    private void Destroy()
    {
    }

    void Update()
    {
    }

    private List<GameObject> objList = new List<GameObject>();
    /// <summary>
    /// A zero total returns before any state is touched, so no icons spawn and the finish callback
    /// never fires. Each burst keeps its own data, so a burst started while another is still
    /// loading or spawning leaves that one alone.
    /// </summary>
    public void setAnimData(Vector3 stPos, Vector3 destPos, uint sumNum, int iconType = 0)
    {
        if (sumNum == 0)
            return;

        objList.Clear();
        // Because the finish callback is cleared here, setFInishCallback has to be called after
        // setAnimData, or the callback meant for this burst is lost.
        onCallbackFinish = null;

        // The loaded object arrives through a callback; if it comes back null, the coroutine loads
        // the prefab itself.
        ResourceLoader.loadUIResource("Main/ImgDiamond", (GameObject go) =>
        {            
            StartCoroutine(startProcessAnim(go, stPos, destPos, sumNum, iconType));
        });
    }

    private void startAnim()
    {
        
    }

    UnityEngine.Events.UnityAction onCallbackFinish;
    public void setFInishCallback( UnityEngine.Events.UnityAction action )
    { 
        onCallbackFinish = action;

    }

    /// <summary>
    /// Counts icons still in flight across all bursts; addDestoryNum never leaves it below zero.
    /// </summary>
    private int destroyAnimNum;
    public void addDestoryNum()
    {
        // A call made while the counter is already 0 takes it to -1, clamps it back to 0, and
        // still runs the finish callback and fires the event.
        destroyAnimNum--;
        if (destroyAnimNum <= 0)
        {
            destroyAnimNum = 0;

            if (onCallbackFinish != null )
            {
                onCallbackFinish();
            }

            KBEngine.Event.fireOut("eventDiamondUpdate");
        }
    }
    private IEnumerator startProcessAnim(GameObject moneyPrefab, Vector3 startPos, Vector3 endPos, uint addSum, int imageType)
    {
        List<ulong> addNumList = new List<ulong>();
        yield return new WaitForSeconds(0.1f);
        if (moneyPrefab == null)
        {
            // The fallback load may finish at once; otherwise the coroutine yields on the loader
            // and checks the result again.
            ResourceLoader res = new ResourceLoader("Prefabs/UI/Main/ImgDiamond.prefab", typeof(GameObject));
            if (res.resource != null)
            {
                moneyPrefab = (GameObject)res.resource;
            }
            else
            {
                yield return res;
                if (res.resource != null)
                {
                    moneyPrefab = (GameObject)res.resource;
                }
            }

        }

        // Without a prefab nothing is counted or spawned, so the finish callback does not fire for
        // this burst.
        if (moneyPrefab == null)
            yield break;

        // Fills addNumList and adds to destroyAnimNum, so this must run before the spawn loop reads
        // the list.
        calcAnimNum(addNumList, addSum, imageType);

        Vector2 stPos = new Vector2();
        stPos.x = startPos.x;
        stPos.y = startPos.y;

        Transform transParent = UIManager.instance.getTipUIRoot();
        for (int i = 0; i < addNumList.Count; ++i)
        {
            GameObject animObj = GameObject.Instantiate(moneyPrefab);
            animObj.transform.SetParent(transParent);
            animObj.layer = LayerMask.NameToLayer("UI");

            animObj.transform.name = moneyPrefab.name;
            animObj.transform.localScale = Vector3.one;
            animObj.transform.localPosition = startPos;

            //给坐标赋初值 圆形 (r = 80)
            double radI = ( i + 1 ) * 360 / addNumList.Count * System.Math.PI / 180;
            radI += Random.Range(-0.3f, 0.3f);

            float dSin = (float)System.Math.Sin(radI);
            float dCos = (float)System.Math.Cos(radI);
            // This is the angle turned by 45 degrees and scaled by the square root of 2. After
            // normalizing, an angle of 0 gives an offset of about (56.6, 56.6), which is 80 units
            // out.
            Vector3 pos = new Vector3(dCos - dSin, dSin + dCos, 0);

            animObj.transform.GetComponent<DiamondCreateCtrl>().setInitData(
                    endPos, addNumList[i], startPos + pos.normalized * 80, imageType);

            animObj.transform.GetComponent<DiamondCreateCtrl>().enabled = true;            
            objList.Add(animObj);
            // Only draws at or under 0.04 pause before the next icon, so roughly three in five
            // spawns wait and the rest appear in the same frame.
            float createSleep = Random.Range(0.01f, 0.06f);

            if (createSleep <= 0.04f)
                yield return new WaitForSeconds(createSleep);
        }
        // The prefab passed into the coroutine is destroyed once every icon has been cloned from
        // it.
        Destroy(moneyPrefab);
    }


    //计算动态创建粒子数量
    private void calcAnimNum(List<ulong> addNumList, uint addSum, int imageType)
    {
        // Splits the total into 5 portions (under 10), 6 (under 100) or 10 (otherwise), whose sum
        // is always the total. Each portion but the last is perCnt, capped by what is left, and
        // the last takes the remainder. For 50, perCnt is 8, giving [8, 8, 8, 8, 8, 10]; for 1234
        // it is 123, with 127 last; for 3, perCnt is 1, giving [1, 1, 1, 0, 0].
        uint sumNum = addSum;
        uint maxCnt = 0;
        uint perCnt = 1;            //每个依次增加的

        if (sumNum < 10)
        {
            maxCnt = 5;
            perCnt = (uint)(sumNum > maxCnt ? 2 : 1);
        }
        else if (sumNum < 100)
        {
            maxCnt = 6;
            perCnt = sumNum / maxCnt;
        }
        else
        {
            maxCnt = 10;
            perCnt = sumNum / maxCnt;
        }

        ulong cash = 1;
        KBEngine.Entity entity = KBEngine.KBEngineApp.app.player();
        if (entity != null)
        {
            cash = (ulong)entity.getDefinedProperty("cash");
            if (imageType == 1)
                cash = (ulong)entity.getDefinedProperty("money");
        }


        if (cash > sumNum)
            cash -= sumNum;

        for (int i = 0; i < (int)(maxCnt - 1); i++)
        {
            uint num = sumNum > perCnt ? perCnt : sumNum;
            addNumList.Add(num);
            sumNum -= num;
        }

        addNumList.Add(sumNum);
        // Each icon lowers this through addDestoryNum, and the finish runs when it reaches zero,
        // once the icons of every burst have landed.
        destroyAnimNum += addNumList.Count;
    }
}
