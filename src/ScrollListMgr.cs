/*
 * Keeps a scrolling list virtual: only cells whose indexes fall inside the visible window exist as
 * active children of this content transform, and cells that leave the window go into a pool for
 * reuse. reloadData recycles every shown cell, then computes the content size and one position per
 * index. After that, each ScrollRect value change works out the first and last visible index from
 * the content's local position, recycles cells beyond either end and asks
 * onDataSourceAdapterHandler to fill each missing index. cellsUsed stays sorted by idx, and
 * indices holds the same indexes for quick lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ScrollListMgr : MonoBehaviour
{
	public static float AUTO_RELOCATE_SPPED = 100f;
	public const int INVALID_INDEX = -1;

	public Transform Transform
	{
		get { return transform;}
	}

	public ScrollRect scrollRect;
    public Vector2 paddingLT = Vector2.zero;
    public Vector2 paddingRB = Vector2.zero;
	public int cellsCount = 0;
	public Vector2 cellsSize = Vector2.zero;
	public Vector2 spacing = new Vector2();
	public ScrollListCell cellTemplate = new ScrollListCell();

	/// <summary>
	/// The adapter receives a pooled cell, or null when the pool is empty, plus the index, and
	/// returns the cell to show.
	/// </summary>
	public delegate T LDataSourceAdapter<T, U>( T arg0, U arg1 );
	public LDataSourceAdapter<ScrollListCell, int> onDataSourceAdapterHandler;

	public bool autoRelocate = false;
	protected float autoRelocateSpeed;
    protected List<ScrollListCell> cellsUsed = null;
    protected List<ScrollListCell> cellsFreed = null;

	/// <summary>
	/// One entry per index, filled by updatePositions: x offsets in horizontal mode, y offsets in
	/// vertical mode.
	/// </summary>
	protected List<float> positions = null;
	/// <summary>
	/// Used as a set of shown indexes; the stored values are always 1.
	/// </summary>
	protected Dictionary<int, int> indices = null;

	public UnityAction<Vector2> eventContentMove = null;

	private void Start()
	{
		initData();
	}

	private void initData()
	{
		// Runs only once, because cellsUsed is null only before the first run. That first run
		// resets autoRelocate, so a value assigned to it earlier is lost.
		if (cellsUsed != null)
			return;

		scrollRect.onValueChanged.AddListener(onScrollValueChange);

		autoRelocate = false;
		autoRelocateSpeed = AUTO_RELOCATE_SPPED;
		cellsUsed = new List<ScrollListCell>();
		cellsFreed = new List<ScrollListCell>();
		positions = new List<float>();
		indices = new Dictionary<int, int>();

		if (cellTemplate == null) 
			cellTemplate = new ScrollListCell();
	}

	public void onScrollValueChange(Vector2 pos)
	{
		// Lists are updated before eventContentMove runs, so a listener already sees the cells for
		// the new position.
		updateCellLists();
		if (eventContentMove != null)
			eventContentMove(pos);
	}

	private void updateCellLists()
	{
		if (cellsCount == 0)
		{
			return;
		}
		int minIndex = 0;
		int maxIndex = 0;

		minIndex = cellBeginIndexFromOffset(getContentOffset());
		maxIndex = cellEndIndexFromOffset(getContentOffset());

		// Relies on cellsUsed being sorted ascending: cells are recycled from the front until one
		// is at or past minIndex. Recycled cells are moved under this transform's parent, out of
		// the content.
		while (cellsUsed.Count > 0)
		{
			var cell = cellsUsed[0];
			var idx = cell.idx;
			if (idx < minIndex)
			{
				indices.Remove(idx);
				cellsUsed.Remove(cell);
				cellsFreed.Add(cell);
				cell.node.SetActive(false);
				cell.reset();
				cell.node.transform.SetParent(transform.parent);
			}
			else
			{
				break;
			}
		}

		while (cellsUsed.Count > 0)
		{
			var cell = cellsUsed[cellsUsed.Count - 1];
			var idx = cell.idx;
			// A cell with an index at or beyond cellsCount stops this loop and is not recycled
			// here.
			if (idx > maxIndex && idx < cellsCount)
			{
				indices.Remove(idx);
				cellsUsed.RemoveAt(cellsUsed.Count - 1);
				cellsFreed.Add(cell);
				cell.node.SetActive(false);
				cell.reset();
				cell.node.transform.SetParent(transform.parent);
			}
			else
			{
				break;
			}
		}

		// Only indexes without a shown cell are created, since updateCellAtIndex adds to indices
		// and a second Add for the same key would throw.
		for (int i = minIndex; i <= maxIndex && i < cellsCount; i++)
		{
			if (indices.ContainsKey(i))
				continue;
			updateCellAtIndex(i);
		}
	}

	public Vector2 getContentOffset()
	{
		return transform.localPosition;
	}

	public virtual void reloadData()
	{
		initData();
		// Used cells only go back to the pool; no new cell is made until the next updateCellLists,
		// from a scroll change or forceUpdateUsecell.
		for (int i = 0; i < cellsUsed.Count; i++)
		{
			var cell = cellsUsed[i];
			cellsFreed.Add(cell);
			cell.node.transform.SetParent(transform.parent);
			cell.node.SetActive(false);
			cell.reset();
		}
		cellsUsed.Clear();
		indices.Clear();
		// positions must be cleared first because updatePositions only appends.
		positions.Clear();
		updatePositions();
	}

    public void removeAllFromUsed()
    {
        if (cellsUsed != null)
        {
            foreach (ScrollListCell cell in cellsUsed)
            {
                // Destroys shown cell objects without returning them to the pool; positions are
                // kept.
                UnityEngine.Object.Destroy(cell.node);
            }
            cellsUsed.Clear();
            indices.Clear();
        }
    }

    public void removeAllFromFreed()
    {
        if (cellsFreed != null)
        {
            foreach (ScrollListCell cell in cellsFreed)
            {
                UnityEngine.Object.Destroy(cell.node);
            }
            cellsFreed.Clear();
        }
    }

	protected void updatePositions()
	{
        if (scrollRect.horizontal)
        {
            // Length is n cells plus n-1 gaps plus both paddings: 5 cells of 100 with spacing 10
            // and padding 20 on each side give 5*110-10+40 = 580.
            float x = cellsCount * (cellsSize.x + spacing.x) - spacing.x;
            x += (paddingLT.x + paddingRB.x);
            float height = cellsSize.y + paddingLT.y + paddingRB.y;
            setContainerSize(new Vector2(x, height));
            for (int i = 0; i < cellsCount; i++)
            {
                // Cell i sits at i*(size+spacing) + paddingLT.x. With 110 per step and padding
                // 20: cell 0 is at 20, cell 1 at 130.
                x = i * (cellsSize.x + spacing.x) + paddingLT.x;
                positions.Add(x);
            }
        }
        else
        {
            float y = cellsCount * (cellsSize.y + spacing.y) - spacing.y;
            y += (paddingLT.y + paddingRB.y);
            float width = cellsSize.x + paddingLT.x + paddingRB.x;
            setContainerSize(new Vector2(width, y));
            y = Mathf.Max(y, GetComponent<RectTransform>().rect.height);
            // Index k gets -paddingLT.y - k*(cellsSize.y+spacing.y), going down from the top: with
            // padding 10 and a step of 110, cell 0 is at -10 and cell 1 at -120. The loop counts
            // down, but entries are appended, so the first entry still belongs to index 0.
            y = -paddingLT.y;
            for (int i=cellsCount- 1; i >= 0; i--)
            {
                positions.Add(y);
                y -= (cellsSize.y + spacing.y);
            }
        }
    
	}

	public void setContainerSize(Vector2 size)
	{
        Vector2 containerSize = GetComponent<RectTransform>().rect.size;
		// Width never drops below the current rect width, while height is set to exactly the
		// requested value; both are truncated to whole units.
		int width =Mathf.Max((int)containerSize.x, (int)size.x);
		int height = (int)size.y;
		transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
	}

	protected ScrollListCell dequeueCell()
	{
		ScrollListCell cell = null;
		// Pooled cells are handed out last-in first-out.
		if (cellsFreed.Count == 0)
		{
			return null;
		}
		else
		{
			cell =  cellsFreed[cellsFreed.Count - 1];
			cellsFreed.Remove(cell);
		}
		return cell;
	}

	protected int cellBeginIndexFromOffset(Vector2 offset)
	{
		if (cellsCount == 0)
		{
			return INVALID_INDEX;
		}

		if (scrollRect.horizontal)
		{
			float offsetx = -offset.x;
			// Moving the content left makes x negative, so -x/step gives the first visible index:
			// x = -250 with a step of 110 gives 2. The result is clamped to 0..cellsCount-1.
			int index = (int)(offsetx / (cellsSize.x + spacing.x));
			index = Mathf.Max(index, 0);
			index = Mathf.Min(cellsCount - 1, index);
			return index;
		}
		else if (scrollRect.vertical)
		{
			// Both height terms read the same RectTransform and cancel, so the index is offset.y /
			// step: 250 with a step of 110 gives 2.
			float offsety = offset.y + transform.GetComponent<RectTransform>().rect.height;
			float viewHeight = GetComponent<RectTransform>().rect.height;
			float fromIndexY = offsety - viewHeight;
			int index = (int)(fromIndexY / (cellsSize.y + spacing.y));
			index = Mathf.Max(index, 0);
			index = Mathf.Min(cellsCount - 1, index);
			return index;
		}

		return INVALID_INDEX;
	}

	protected int cellEndIndexFromOffset(Vector2 offset)
	{
		if (cellsCount == 0)
		{
			return INVALID_INDEX;
		}

		if (scrollRect.horizontal)
		{
			// The end adds the parent's width and the left padding to the scrolled distance: x =
			// -250, parent width 400 and paddingLT.x 20 give 670/110, index 6.
			float offsetx = -(offset.x + -transform.parent.GetComponent<RectTransform>().rect.width) + paddingLT.x;
			int index = (int)(offsetx / (cellsSize.x + spacing.x));
			index = Mathf.Max(index, 0);
			index = Mathf.Min(cellsCount - 1, index);
			return index;
		}
		else if (scrollRect.vertical)
		{
			
			float offsety = offset.y + transform.parent.GetComponent<RectTransform>().rect.height + paddingLT.y;
			int index = (int)(offsety / (cellsSize.y + spacing.y));
			index = Mathf.Max(index, 0);
			index = Mathf.Min(cellsCount - 1, index);
			return index;
		}

		return INVALID_INDEX;
	}

    public Vector2 cellPositionFromIndex(int idx)
	{
        // Returns zero for INVALID_INDEX or for an index with no stored position, e.g. before
        // reloadData has run.
        if (idx == INVALID_INDEX || idx >= positions.Count)
		{
			return Vector2.zero;
		}
        if (scrollRect.horizontal)
        {
            return new Vector2(positions[idx], -paddingLT.y);
        }
        else 
        {
            return new Vector2(paddingLT.x, positions[idx]);
        }
	}

	/// <summary>
	/// Inserts before the first cell with a larger idx, which keeps cellsUsed ascending as
	/// updateCellLists needs; a cell with an equal idx goes after it.
	/// </summary>
	protected void insertSortableCell(ScrollListCell cell, int idx)
	{
		if (cellsUsed.Count == 0)
		{
			cellsUsed.Add(cell);
		}
		else
		{
			for (int i = 0; i < cellsUsed.Count; i++)
			{
				if (cellsUsed[i].idx > idx)
				{
					cellsUsed.Insert(i, cell);
					return;
				}
			}
			cellsUsed.Add(cell);
		}
	}

	public ScrollListCell cellAtIndex(int idx)
	{
		if (!indices.ContainsKey(idx))
		{
			return null;
		}

		for (int i = 0; i < cellsUsed.Count; i++)
		{
			if (cellsUsed[i].idx == idx)
			{
				return cellsUsed[i];
			}
		}
		return null;
	}

	public virtual void updateCellAtIndex(int idx)
	{
		// The handler must return a non-null cell; a null result is logged as an error.
		var cell = onDataSourceAdapterHandler(dequeueCell(), idx);
		if (cell == null) Debug.LogError("cell can not be NULL");
		cell.idx = idx;
		RectTransform rt = cell.node.GetComponent<RectTransform>();
        if (scrollRect.horizontal)
        {
            // The pivot is bottom-left in horizontal mode and top-left in vertical mode, matching
            // the negative y positions measured down from the top.
            rt.pivot = Vector2.zero;
        }
        else 
        {
            rt.pivot = new Vector2(0, 1);
        }
        rt.sizeDelta = cellsSize;
        // Passing false keeps the local values, so the position set next is in content space.
        cell.node.transform.SetParent(transform, false);
		cell.node.transform.localScale = Vector3.one;
		cell.node.transform.localPosition = cellPositionFromIndex(idx);
		cell.node.SetActive(true);
		insertSortableCell(cell, idx);
		indices.Add(idx, 1);
	}

	public bool hasIndex(int idx)
	{
		return indices.ContainsKey(idx) ? true : false;
	}

	public void forceUpdateUsecell()
	{
		if (cellsUsed == null) return;
		updateCellLists();
		// Return values are ignored, so the handler must refresh the given cell in place.
		foreach (ScrollListCell cell in cellsUsed)
			onDataSourceAdapterHandler(cell, cell.idx);
	}
}
