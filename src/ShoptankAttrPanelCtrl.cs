/*
 * Shows a shop popup for one tank. A caller stores the tank id through showTankAttr before Start
 * runs; Start then wires the buttons, finds the shop panel and fills the view. Six read-only
 * sliders show the tank's stats, each divided by a cap from the max table. The buy or own state,
 * the price and the name image come from the buy table and the shop panel, and an animated tank
 * model is loaded under the selection image. OK, close or a click on the root all destroy the
 * popup, and OK on an unowned tank also asks the shop panel to confirm a purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ShoptankAttrPanelCtrl : MonoBehaviour {

	private GameObject tankObj;

	private ShopPanelCtrl shopPanelCtrl;
		
	/// <summary>
	/// Zero means no tank, and Start fills the view only when this is above zero. A showTankAttr
	/// call after Start changes the id the buttons use but never redraws the stats or the model.
	/// </summary>
	private int curTankID = 0;

	// Use this for initialization
	void Awake () {
		this.gameObject.AddComponent<DisableEasytouch>();
	}

	// Use this for initialization
	void Start () {
		tankObj = this.gameObject.transform.FindChild("img_bg").gameObject;
		tankObj.transform.Find("bt_ok").GetComponent<Button>().onClick.AddListener(onBtnBuy);
		tankObj.transform.Find("bt_close").GetComponent<Button>().onClick.AddListener(onBtnClose);
		// A click on the root object's own Button also dismisses the popup, not only the close
		// button inside img_bg.
		this.gameObject.GetComponent<Button>().onClick.AddListener(onBtnClose);

		// Must run before updateTankAttr, because updateBtnInfo returns early while shopPanelCtrl
		// is null and would leave the button label, price and name image unset.
		initShopPanel();
		if(curTankID > 0)
		{
			updateTankAttr(curTankID);
		}
	}

	public void showTankAttr(int tankID)
	{
		// An id of zero is ignored, so the previously stored id stays.
		if(tankID == 0)
		{
			return;
		}
		curTankID = tankID;
	}

	void updateTankAttr(int tankID)
	{
		Dictionary<int, object> tankAttr = TableDataManager.instance.getTableData("TankDataInfoTable");
		Dictionary<int, object> tankMaxAttr = TableDataManager.instance.getTableData("TankDataMaxInfoTable");

		TankDataInfo attrInfo = new TankDataInfo();
		// An id missing from TankDataInfoTable returns here, leaving the sliders, the button texts
		// and the model untouched.
		if(tankAttr.ContainsKey(tankID))
		{
			object obj;
			if(tankAttr.TryGetValue(tankID, out obj))
			{
				attrInfo = (TankDataInfo)obj;
			}
		}
		else
		{
			return;
		}

		TankDataMaxInfo tankMax = new TankDataMaxInfo();
		// Only the row with key 1 of the max table is used. An empty table leaves a freshly built
		// TankDataMaxInfo, so every cap falls back to the defaults below.
		if(tankMaxAttr.Count>0)
		{
			tankMax = (TankDataMaxInfo)tankMaxAttr[1];
		}
		// Zero caps are replaced with fixed defaults so no slider divides by zero. For example,
		// moveDist 1.25 with no move cap gives 1.25 / 2.5 = 0.5 on slider1.
		tankMax.hpMax = tankMax.hpMax==0?1200:tankMax.hpMax;
		tankMax.moveDistMax = tankMax.moveDistMax==0?2.5f:tankMax.moveDistMax;
		tankMax.maxPowerMax = tankMax.maxPowerMax==0?25:tankMax.maxPowerMax;
		tankMax.gunAngleMax = tankMax.gunAngleMax==0?90:tankMax.gunAngleMax;
		tankMax.mainGunHurtMax = tankMax.mainGunHurtMax==0?450:tankMax.mainGunHurtMax;
		tankMax.vicGunHurtMax = tankMax.vicGunHurtMax==0?450:tankMax.vicGunHurtMax;

		Slider slider = tankObj.transform.Find("slider0").GetComponent<Slider>();
		// The sliders only display values, so dragging is turned off. A stat above its cap is
		// clamped by the Slider to its maxValue.
		slider.interactable = false;
		slider.value = attrInfo.hp/tankMax.hpMax;
		slider = tankObj.transform.Find("slider1").GetComponent<Slider>();
		slider.interactable = false;
		slider.value = attrInfo.moveDist/tankMax.moveDistMax;
		slider = tankObj.transform.Find("slider2").GetComponent<Slider>();
		slider.interactable = false;
		// This slider shows the width of the gun's angle range, maxGunAngle minus minGunAngle, not
		// either angle alone.
		slider.value = (attrInfo.maxGunAngle-attrInfo.minGunAngle)/tankMax.gunAngleMax;
		slider = tankObj.transform.Find("slider3").GetComponent<Slider>();
		slider.interactable = false;
		slider.value = attrInfo.mainGunHurt/tankMax.mainGunHurtMax;
		slider = tankObj.transform.Find("slider4").GetComponent<Slider>();
		slider.interactable = false;
		slider.value = attrInfo.vicGunHurt/tankMax.vicGunHurtMax;
		slider = tankObj.transform.Find("slider5").GetComponent<Slider>();
		slider.interactable = false;
		slider.value = attrInfo.maxPower/tankMax.maxPowerMax;

		// updateBtnInfo reads curTankID rather than the tankID parameter. Both are the same here
		// because Start passes curTankID.
		updateBtnInfo();
		updateTankAnimotion(tankID);
	}

	/// <summary>
	/// Hides the placeholder image and keeps the model if it is already showing. Otherwise it
	/// clears every child and asynchronously loads the prefab named in the tank table.
	/// </summary>
	void updateTankAnimotion(int tankid)
	{
		GameObject tankSelectObj = tankObj.transform.Find("img_tankselect").gameObject;
		tankSelectObj.GetComponent<Image>().enabled = false;
		string strPrefab = getTankAnimotion(tankid);
		// The loaded model is renamed to the prefab name below, which lets this lookup recognise
		// it on a later call.
		if(tankSelectObj.transform.FindChild(strPrefab) != null)
		{
			return;
		}
		// DestroyImmediate makes childCount drop on each pass. Destroy is deferred to the end of
		// the frame, so with it this loop would never end.
		while(tankSelectObj.transform.childCount > 0)
		{
			Object.DestroyImmediate(tankSelectObj.transform.GetChild(0).gameObject);
		}
		ResourceHelper.instance.getTankAnim(strPrefab, (goTank) =>
		{
			goTank.transform.SetParent(tankSelectObj.transform);
			goTank.transform.name = strPrefab;
			goTank.transform.localPosition = new Vector3(0, -50, -0.01f);
			goTank.transform.localScale = new Vector3(0.6f, 0.6f, 1);
			// Both the UI layer and the Tip sorting layer are set on the renderers of the loaded
			// root object.
			goTank.layer = LayerMask.NameToLayer("UI");
			Renderer[] objRenders = goTank.GetComponents<Renderer>();
			foreach(Renderer item in objRenders)
			{
				item.sortingLayerName = "Tip";
			}
		});
	}

	string getTankAnimotion(int tank)
	{
		Dictionary<int, object> dict = TableDataManager.instance.getTableData("TankDataInfoTable");
		if(!dict.ContainsKey(tank))
		{
			// An unknown id logs an error and yields an empty prefab name.
			Debug.LogError("错误的坦克编号");
			return string.Empty;
		}

		object obj;
		if(dict.TryGetValue(tank, out obj))
		{
			return ((TankDataInfo)obj).tankAnimotion;
		}
		return string.Empty;
	}

	void initShopPanel()
	{
		// The shop panel is looked up once and then cached.
		if(shopPanelCtrl == null)
		{
			shopPanelCtrl = UIManager.instance.getPanelInBase<ShopPanelCtrl>();
		}
	}

	void updateBtnInfo()
	{
		if(shopPanelCtrl == null)
		{
			return;
		}

		bool isOwner = shopPanelCtrl.isOwnerTank(curTankID);

		Dictionary<int, object> buyDict = TableDataManager.instance.getTableData("TankDataBuyTable");
		// If the tank has no buy-table row, a freshly constructed tankDataBuyInfo supplies the
		// price and image name.
		tankDataBuyInfo buyInfo = new tankDataBuyInfo();
		if(buyDict.ContainsKey(curTankID))
		{
			buyInfo = (tankDataBuyInfo)buyDict[curTankID];
		}

		GameObject objOkTip = tankObj.transform.FindChild("bt_ok/tx_ok").gameObject;
		GameObject objBuyPrice = tankObj.transform.FindChild("txt_price").gameObject;
		GameObject objOwnTxt = tankObj.transform.FindChild("txt_have").gameObject;
		// An owned tank shows the confirm label and the owned text with no price. An unowned tank
		// shows the buy label and its price formatted as diamonds.
		if(isOwner)
		{
			objOkTip.GetComponent<Text>().text = LocalUtil.getText("Common.Sure");
			objOwnTxt.SetActive(true);
			objBuyPrice.SetActive(false);
		}
		else
		{
			objOkTip.GetComponent<Text>().text = LocalUtil.getText("Shop.strBuy");
			objOwnTxt.SetActive(false);
			objBuyPrice.SetActive(true);
			objBuyPrice.GetComponent<Text>().text = shopPanelCtrl.getPriceText(buyInfo.price, PriceType.PriceType_diamond);
		}

		System.Action<Sprite> cb = (Sprite sp) =>
		{
			tankObj.transform.Find("img_name").GetComponent<Image>().sprite = sp;
		};
		// The name sprite arrives through the callback, so it can be set after this method has
		// returned.
		ResourceHelper.instance.getTankNameImg(buyInfo.imgName, cb);
	}

	public void onBtnBuy()
	{
		// Closing first still lets the rest run, because Destroy takes effect only at the end of
		// the frame. For an owned tank, OK does nothing but close.
		onBtnClose();

		if(shopPanelCtrl == null)
		{
			return;
		}

		bool isOwner = shopPanelCtrl.isOwnerTank(curTankID);
		if(!isOwner)
		{
			shopPanelCtrl.onUpdateBuyEnsure(ShopTabType.ShopTabType_tank, curTankID);
		}
	}

	public void onBtnClose()
	{
		// SetActive(false) hides the popup at once, and Destroy removes it at the end of the
		// frame.
		this.gameObject.SetActive(false);
		Destroy(this.gameObject);
	}
}
