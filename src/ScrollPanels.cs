/*
 * Pages horizontally between full-screen panels. One container per panel name is laid out side by
 * side, a screen width apart, under this object, and each panel's UI is shown into its container
 * through UIManager, either all at once or when it first comes into view. EasyTouch swipe events
 * drag the strip, damped past the first and last page, and at swipe end or touch up a DOTween move
 * snaps it to a page; move does the same for code-driven paging. The current page is always
 * derived from the strip's local x, and Update reports each change through onPageChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Carries the previous and the new page index.
/// </summary>
public class PageChangeEvent : UnityEvent<int, int> { }

public class ScrollPanels : MonoBehaviour
{
	private int rightBorder { get { return 0; } }
	/// <summary>
	/// The overscroll limits sit 0.68 of a page beyond each border; at a limit the damped drag in
	/// onSwipe stops moving.
	/// </summary>
	private int rightLimit { get { return (int)(0.68f * panelOffset); } }
	private int leftBorder { get { return -(panels.Length - 1) * panelOffset; } }
	private int leftLimit { get { return (int)(-(panels.Length - 1 + 0.68f) * panelOffset); } }
	private enum SwipeStateType { NoSwipe, SwipeStart, Swiping, SwipeEnd };
	public string[] panels;
	public int initIndex = 0;
	public bool graduallyLoad = false;
	public bool snap = true;
	public PageChangeEvent onPageChanged = new PageChangeEvent();
	public event UnityAction<int> onDragStart;
	public SwipeCompleteShowType swipeCompleteShowType = SwipeCompleteShowType.OnlyCurrent;

	//private
	private GameObject[] panelContainers;
	private bool[] panelLoaded;
	private RectTransform rectTrans;
	/// <summary>
	/// Set by move and cleared when its tween completes; while it is set, Update reports no page
	/// changes, so a programmatic move fires onPageChanged once, on arrival.
	/// </summary>
	private bool isClickBtn = false;
	private int panelOffset = 0;
	private int panelCount = 0;
	/// <summary>
	/// Stays -1 until Update first sees a page, so the first onPageChanged reports -1 as the
	/// previous index.
	/// </summary>
	private int curIndex = -1;
	//end

	public float moveTime = 0.4f;
	/// <summary>
	/// Minimum final-frame movement that counts as a flick to the neighbouring page.
	/// </summary>
	private int swipeDelta = 20;
	public int degMax = 20;
	public Rect touchRect = new Rect(0, 60, 1334, 610);
	private Rect scaledTouchRect;
	private CanvasGroup canvasGroup;
	private SwipeStateType swipeState = SwipeStateType.NoSwipe;

	void Awake()
	{
		initEasytouch();

		// With no panels set on the component, the containers are built later by init.
		if (panels != null && panels.Length > 0)
		{
			panelCount = panels.Length;
			initIndex = Mathf.Clamp(initIndex, 0, panelCount - 1);
			initContainer();
			loadPanels();
		}

		scaledTouchRect = UIUtil.scaleRect(touchRect);
		canvasGroup = gameObject.AddComponent<CanvasGroup>();
	}

	void OnEnable()
	{
		registerTouch();
	}

	void OnDisable()
	{
		removeTouch();
	}

	void Update()
	{
		if (isClickBtn)
			return;

		updateCurrentPage();
	}

	void OnDestroy()
	{
		removeTouch();
		Destroy(gameObject.GetComponent<EasyTouch>());
	}

	private void registerTouch()
	{
		EasyTouch.On_SwipeStart += onSwipeStart;
		EasyTouch.On_Swipe += onSwipe;
		EasyTouch.On_SwipeEnd += onSwipeEnd;
		EasyTouch.On_TouchUp += onTouchUp;
	}

	private void removeTouch()
	{
		EasyTouch.On_SwipeStart -= onSwipeStart;
		EasyTouch.On_Swipe -= onSwipe;
		EasyTouch.On_SwipeEnd -= onSwipeEnd;
		EasyTouch.On_TouchUp -= onTouchUp;
	}

	private void onSwipeStart(Gesture gesture)
	{
		if (RoomManager.instance != null && RoomManager.instance.isGuideMode())
			return;

		if (swipeState == SwipeStateType.SwipeStart ||
		    swipeState == SwipeStateType.Swiping)
		{
			return;
		}

		swipeState = SwipeStateType.NoSwipe;

		if (!scaledTouchRect.Contains(gesture.startPosition))
			return;

		// The angle is folded to its deviation from horizontal: a delta of (10, 3) gives about 17
		// degrees and may start a swipe, while (-10, 5) gives about 153, folds to 27, and is
		// rejected with degMax 20.
		float deg = Mathf.Abs(Mathf.Atan2(gesture.deltaPosition.y, gesture.deltaPosition.x) * (180 / Mathf.PI));
		if (deg > 90)
			deg = 180 - deg;
		if (deg > degMax)
		{
			return;
		}

		swipeState = SwipeStateType.SwipeStart;

		// Stops any running snap tween, so the finger takes over from the current position.
		rectTrans.DOKill();

		int index = getCurIndex();
		showSideContainer(index);
	
		// Inner ScrollRects and raycasts stay off while paging, so child lists do not scroll too.
		// The tween completion turns them back on, or onTouchUp when snap is off.
		setEnableScrollRect(index, false);

		if (onDragStart != null)
			onDragStart(index);
	}

	private void onSwipe(Gesture gesture)
	{
		if (swipeState != SwipeStateType.SwipeStart &&
		    swipeState != SwipeStateType.Swiping)
		{
			return;
		}

		swipeState = SwipeStateType.Swiping;

		// The screen delta is divided by the reference resolution scale to get local units.
		float posX = rectTrans.localPosition.x + gesture.deltaPosition.x / UIUtil.getReferenceResolutionScale();
		if (posX > rightBorder)
		{
			// Past the border the step shrinks with the distance left to the limit: with
			// panelOffset 1000 the right limit is 680, and from x 170 a delta of 10 gives posX
			// 180, replaced by 170 + (680-180)/1000*10 = 175.
			posX = rectTrans.localPosition.x + (rightLimit - posX) / panelOffset * gesture.deltaPosition.x;
		}
		else if (posX < leftBorder)
		{
			posX = rectTrans.localPosition.x + (posX - leftLimit) / panelOffset * gesture.deltaPosition.x;
		}
		rectTrans.localPosition = new Vector2(posX, 0);

		int index = getCurIndex();
		showSideContainer(index);
	}

	private void onSwipeEnd(Gesture gesture)
	{
		if (!snap)
		{
			return;
		}

		if (swipeState != SwipeStateType.Swiping)
		{
			return;
		}

		swipeState = SwipeStateType.SwipeEnd;

		int index = getCurIndex();

		if (gesture.swipe == EasyTouch.SwipeDirection.Left)
		{
			if (index < panelCount - 1)
			{
				// The page advances only if the last frame moved more than swipeDelta and the
				// content has not passed half a page yet (then index is the next page already).
				// Otherwise it snaps back to the nearest page.
				if (-gesture.deltaPosition.x > swipeDelta && -rectTrans.localPosition.x > index * panelOffset)
				{
					index = index + 1;
					moveInternal(index);
				}
				else
				{
					moveInternal(index);
				}
			}
			else
			{
				moveInternal(panelCount - 1);
			}
		}
		else if (gesture.swipe == EasyTouch.SwipeDirection.Right)
		{
			if (index > 0)
			{
				// Mirror of the left case: the strip goes back one page only on a fast enough
				// rightward last frame while it sits right of the current page's position.
				if (gesture.deltaPosition.x > swipeDelta && -rectTrans.localPosition.x < index * panelOffset)
				{
					index = index - 1;
					moveInternal(index);
				}
				else
				{
					moveInternal(index);
				}
			}
			else
			{
				moveInternal(0);
			}
		}
		else
		{
			// Any other swipe direction snaps to the nearest page.
			moveInternal(index);
		}
	}

	private void onTouchUp(Gesture gesture)
	{
		// State is always reset here. A snap runs only if the touch ended while a swipe had
		// started or was still Swiping, meaning no SwipeEnd snapped first.
		var tmpState = swipeState;
		swipeState = SwipeStateType.NoSwipe;
		if (!snap)
		{
			// No tween completes without a snap, so the lists and raycasts come back on here.
			if (tmpState == SwipeStateType.SwipeStart || tmpState == SwipeStateType.Swiping)
				setEnableScrollRect(getCurIndex(), true);
			return;
		}

		if (tmpState != SwipeStateType.Swiping && tmpState != SwipeStateType.SwipeStart)
		{
			return;
		}
		moveInternal(getCurIndex());
	}

	private void initEasytouch()
	{
		if (!EasyTouch.instance)
		{
			gameObject.AddComponent<EasyTouch>();
		}
		EasyTouch.SetEnableAutoSelect(false);
		EasyTouch.SetEnable2FingersGesture(false);
		EasyTouch.SetUICompatibily(false);
		EasyTouch.SetStationaryTolerance(0);
	}

	private void initContainer()
	{
		Vector2 resolution = UIManager.instance.GetScreenResolution();
		// One page step equals the screen width reported by UIManager, which is also the container
		// size.
		panelOffset = (int)resolution.x;

		rectTrans = gameObject.AddComponent<RectTransform>();
		gameObject.layer = LayerMask.NameToLayer("UI");
		rectTrans.SetAsFirstSibling();
		rectTrans.localScale = Vector3.one;
		rectTrans.sizeDelta = new Vector2(resolution.x, resolution.y);
		rectTrans.anchorMin = Vector2.one * 0.5f;
		rectTrans.anchorMax = Vector2.one * 0.5f;
		rectTrans.pivot = Vector2.one * 0.5f;

		panelContainers = new GameObject[panelCount];
		for (int i = 0; i < panelCount; i++)
		{
			GameObject container = new GameObject("Container");
			container.layer = LayerMask.NameToLayer("UI");
			container.transform.SetParent(this.rectTrans);
			RectTransform containerRectTransform = container.AddComponent<RectTransform>();
			// Container i sits i screen widths to the right, so showing page i means moving this
			// strip to -i*panelOffset.
			containerRectTransform.anchoredPosition = new Vector2(resolution.x * i, 0);
			containerRectTransform.sizeDelta = new Vector2(resolution.x, resolution.y);
			containerRectTransform.anchorMin = Vector2.one * 0.5f;
			containerRectTransform.anchorMax = Vector2.one * 0.5f;
			containerRectTransform.pivot = Vector2.one * 0.5f;
			containerRectTransform.localScale = Vector3.one;
			panelContainers[i] = container;
		}
	}

	private void loadPanels()
	{
		if (panelCount == 0)
			return;

		panelLoaded = new bool[panelCount];
		for (int i = 0; i < panelCount; i++)
		{
			panelLoaded[i] = false;
		}

		// With graduallyLoad, only the initial page is shown now; the others load in showContainer
		// or showSideContainer the first time they are needed.
		if (!graduallyLoad || panelCount == 1)
		{
			for (int i = 0; i < panelCount; i++)
			{
				loadPanel(i);
			}
		}
		else
		{
			loadPanel(initIndex);
		}

		// Starts with the initial page centred.
		rectTrans.anchoredPosition = new Vector2(panelOffset * -initIndex, 0);
	}

	private void loadPanel(int index)
	{
		UIManager.instance.showUI(panels[index], panelContainers[index].transform);
		panelLoaded[index] = true;
	}

	private void updateCurrentPage()
	{
		if (panels.Length <= 1)
			return;

		int index = getCurIndex();
		if (index != curIndex)
		{
			// A throwing listener is logged and curIndex still advances, so the same change is not
			// reported again.
			try
			{
				invokeOnPageChanged(curIndex, index);
			}
			catch (System.Exception err)
			{
				Debug.Log("scrollPageChange(" + curIndex + " to " + index + "):" + err.ToString());
			}
			curIndex = index;
		}
	}

	private void invokeOnPageChanged(int lastIndex, int curIndex)
	{
		if (onPageChanged != null)
			onPageChanged.Invoke(lastIndex, curIndex);
	}

	private void showContainer(int index)
	{
		panelContainers[index].SetActive(true);
		if (!panelLoaded[index])
		{
			loadPanel(index);
		}
	}

	private void setEnableScrollRect(int index, bool isEnable)
	{
		canvasGroup.blocksRaycasts = isEnable;

		// Raycasts are switched on the CanvasGroup for the whole pager, but ScrollRects only in
		// the given page's container, inactive ones included.
		ScrollRect[] scrollRects = panelContainers[index].GetComponentsInChildren<ScrollRect>(true);
		foreach (ScrollRect scrollRect in scrollRects)
		{
			scrollRect.enabled = isEnable;
		}
	}

	private void moveInternal(int offsetIndex)
	{
		rectTrans.DOKill();
		// On completion isClickBtn is cleared, container visibility is set by
		// swipeCompleteShowType around the page the strip ended on, and that page's lists and
		// raycasts come back on.
		rectTrans.DOLocalMoveX(panelOffset * -offsetIndex, moveTime).OnComplete(() =>
		{
			isClickBtn = false;
			int index = getCurIndex();
			switch (swipeCompleteShowType)
			{
				case SwipeCompleteShowType.OnlyCurrent:
					for (int i = 0; i < panelCount; i++)
					{
						bool isActive = i == index;
						panelContainers[i].SetActive(isActive);
					}
					break;
				case SwipeCompleteShowType.CurrentAndSides:
					for (int i = 0; i < panelCount; i++)
					{
						bool isActive = i == index || i == index - 1 || i == index + 1;
						panelContainers[i].SetActive(isActive);
					}
					break;
				case SwipeCompleteShowType.All:
					for (int i = 0; i < panelCount; i++)
					{
						bool isActive = true;
						panelContainers[i].SetActive(isActive);
					}
					break;
			}
			setEnableScrollRect(index, true);
		});
	}

	/// <summary>
	/// Activates the neighbours on both sides, loading them on first use, so they are visible while
	/// dragging.
	/// </summary>
	private void showSideContainer(int index)
	{
		if (index > 0)
		{
			int sideIndex = index - 1;
			panelContainers[sideIndex].SetActive(true);
			if (!panelLoaded[sideIndex])
			{
				loadPanel(sideIndex);
			}
		}
		if (index < panelCount - 1)
		{
			int sideIndex = index + 1;
			panelContainers[sideIndex].SetActive(true);
			if (!panelLoaded[sideIndex])
			{
				loadPanel(sideIndex);
			}
		}
	}

	/// <summary>
	/// Same setup as Awake, for panels chosen at run time; a null or empty array is ignored.
	/// </summary>
	public void init(string[] panelArr, int index)
	{
		if (panelArr == null || panelArr.Length == 0)
		{
			return;
		}

		panelCount = panelArr.Length;
		initIndex = Mathf.Clamp(index, 0, panelCount - 1);

		panels = panelArr;

		initContainer();
		loadPanels();
	}

	public int getCurIndex()
	{
		// Pages sit at 0, -panelOffset, -2*panelOffset and so on, so the quotient is minus the
		// page number; clamping to 1-panelCount..0 keeps it valid. With panelOffset 1000 and x
		// -2000 the result is 2.
		var page = Mathf.Clamp(UIUtil.roundToInt(rectTrans.localPosition.x / panelOffset), 1 - panelCount, 0);
		return Mathf.Abs(page);
	}

	public void move(int index)
	{
		if (index < 0)
		{
			return;
		}

		if (index >= panelCount)
			return;
		if (curIndex == index)
			return;

		// Every container between the current and the target page is activated and loaded first,
		// so pages passed during the tween are not blank.
		if (curIndex != -1)
		{
			if (curIndex < index)
			{
				for (int i = curIndex + 1; i <= index; i++)
				{
					showContainer(i);
				}
			}
			else if (curIndex > index)
			{
				for (int i = index; i < curIndex; i++)
				{
					showContainer(i);
				}
			}
		}

		isClickBtn = true;

		moveInternal(index);
	}

	public void dispose()
	{
		// Kills the tween first so none is left moving the transform being destroyed.
		rectTrans.DOKill();
		Destroy(this.gameObject);
	}

	public T getPanel<T>(int index) where T : MonoBehaviour
	{
		// Searches the page's container and its children; an index out of range gives null.
		if (index >= 0 && index < panelCount)
			return panelContainers[index].GetComponentInChildren<T>();

		return null;
	}
}
