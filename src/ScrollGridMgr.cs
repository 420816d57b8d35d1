/*
 * Virtualised grid placed on a ScrollRect's content that shows only the rows in view and recycles
 * their cells. reloadData recycles every shown cell, works out the row count and the position of
 * every index, sizes the content, then fills the visible rows. On each scroll change, cells in
 * rows above the first visible row or below the last are deactivated, moved under the content's
 * parent and put on the free list, and each missing index in the visible rows is built by
 * onDataSourceAdapterHandler from a recycled cell or null. cellsCount, cols, sizes and the handler
 * must be set before reloadData.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using DG.Tweening;

public class ScrollGridMgr : MonoBehaviour {
    public const int INVALID_INDEX = -1;

    /// <summary>
    /// Default copied into autoRelocateSpeed by initData.
    /// </summary>
    public static float AUTO_RELOCATE_SPPED = 100.0f;

    private bool bInit = false;

    public ScrollRect scrollRect;

    public int cellsCount;
    public int cols;
    /// <summary>
    /// Row count computed in updatePositions.
    /// </summary>
    protected int _rows;

    public Vector2 paddingLT = Vector2.zero;
    public Vector2 paddingRB = Vector2.zero;
    public Vector2 cellsSize;
    public Vector2 spacing;

    /// <summary>
    /// cellsUsed stays sorted by ascending idx, so its front holds the top rows and its back the
    /// bottom rows.
    /// </summary>
    protected List<ScrollGridCell>      cellsUsed;
    protected List<ScrollGridCell>      cellsFreed;
    protected List<Vector2>             positions;
    /// <summary>
    /// Used as a set of shown indices; every value is 1.
    /// </summary>
    protected Dictionary<int, int>      indices;

    public ScrollGridCell cellTemplate = new ScrollGridCell();

    public bool autoRelocate;
    protected float autoRelocateSpeed;

    /// <summary>
    /// The handler gets a recycled cell or null plus the index, and must return the filled cell.
    /// </summary>
    public delegate T0 LDataSourceAdapter<T0,T1>(T0 arg0,T1 arg1);

    public LDataSourceAdapter<ScrollGridCell,int> onDataSourceAdapterHandler;

    public UnityAction<Vector2> eventContentMove;

    public Transform Transform
    {
        get
        {
            return this.transform;
        }
    }

    private void Start()
    {
        initData();
    }

    public void initData()
    {
        // The guard lets both Start and reloadData call this while adding the scroll listener only
        // once.
        if(bInit == true)
        {
            return;
        }
        bInit = true;

        scrollRect.onValueChanged.AddListener(onScrollValueChange);

        _rows = 0;

        autoRelocate = false;
        autoRelocateSpeed = AUTO_RELOCATE_SPPED;

        cellsUsed = new List<ScrollGridCell>();
        cellsFreed = new List<ScrollGridCell>();

        positions = new List<Vector2>();

        indices = new Dictionary<int, int>();

        if (cellTemplate == null)
        {
            cellTemplate = new ScrollGridCell();
        }
    }

    public void onScrollValueChange(Vector2 pos)
    {
        updateCellGrids();

        if (eventContentMove != null)
        {
            eventContentMove(pos);
        }
    }

    public void updateCellGrids()
    {
        // With no cells nothing is shown or recycled.
        if(cellsCount == 0)
        {
            return;
        }

        int startRow = 0, endRow = 0;
        startRow = cellBeginRowFromOffset ( getContentOffset () );
        endRow = cellEndRowFromOffset ( getContentOffset () );

        // Recycles from the front while cells sit above startRow; the sort order lets it stop at
        // the first visible cell.
        while (cellsUsed.Count > 0) {
            ScrollGridCell cell = cellsUsed[0];
            int row = cell.row;
            int idx = cell.idx;

            if (row < startRow) {
                indices.Remove(idx);
                cellsUsed.Remove(cell);
                cellsFreed.Add(cell);
                cell.node.SetActive(false);
                cell.reset();

                // Freed cells are inactive and parented outside the content.
                cell.node.transform.SetParent(this.transform.parent);
            } else {
                break;
            }
        }

        // Recycles from the back in the same way for cells below endRow.
        while (cellsUsed.Count > 0) {
            ScrollGridCell cell = cellsUsed[cellsUsed.Count-1];
            int row = cell.row;
            int idx = cell.idx;

            if (row > endRow && row < _rows) {
                indices.Remove(idx);
                cellsUsed.RemoveAt(cellsUsed.Count-1);
                cellsFreed.Add(cell);
                cell.node.SetActive(false);
                cell.reset();

                cell.node.transform.SetParent(this.transform.parent);
            } else {
                break;
            }
        }

        // Each row spans cols indices: with cols 3, row 2 covers indices 6 to 8, capped below
        // cellsCount.
        for (int i = startRow; i <= endRow && i < _rows; ++i) {
            int firstIdx = cellFirstIndexFromRow(i);
            int lastIdx = cols + firstIdx;

            for (int idx = firstIdx; idx < lastIdx && idx < cellsCount; ++idx) {
                // Indices already on screen are left untouched.
                if (indices.ContainsKey(idx)) {
                    continue;
                }
                updateCellAtIndex(idx, i);
            }
        }
    }

    public Vector2 getContentOffset()
    {
        return this.transform.localPosition;
    }

    public virtual void reloadData()
    {
        initData();

        // Every shown cell is recycled, so after the rebuild the handler is asked again for each
        // visible index.
        for (int i = 0; i < cellsUsed.Count; i++)
        {
            ScrollGridCell cell = cellsUsed[i];
            cellsFreed.Add(cell);
            cell.node.transform.SetParent(this.transform.parent);
            cell.node.SetActive(false);
            cell.reset();
        }

        cellsUsed.Clear();

        indices.Clear();
        positions.Clear();

        updatePositions();
        // Fills the visible rows and also fires eventContentMove.
        onScrollValueChange(getContentOffset());
    }

    public void removeAllFromUsed()
    {
        if(cellsUsed != null)
        {
            foreach(ScrollGridCell item in cellsUsed)
            {
                GameObject.Destroy(item.node);
            }
            cellsUsed.Clear();
            indices.Clear();
        }
    }

    public void removeAllFromFreed()
    {
        if (cellsFreed != null)
        {
            foreach (ScrollGridCell item in cellsFreed)
            {
                GameObject.Destroy(item.node);
            }
            cellsFreed.Clear();
        }
    }

    protected void updatePositions()
    {
        // Ceiling division, so cols must be nonzero: 10 cells in 3 columns give 3 + 1 = 4 rows.
        _rows = this.cellsCount / this.cols;
        if (this.cellsCount % this.cols > 0)
        {
            ++_rows;
        }

        // Content height: 4 rows, cell height 100, spacing 10, padding 20 and 20 give 4*110 - 10 +
        // 40 = 470.
        float newY = _rows * (this.cellsSize.y + this.spacing.y) - this.spacing.y;
        newY += paddingLT.y + paddingRB.y;

        float newX = cols * (cellsSize.x + spacing.x) - spacing.x + paddingLT.x + paddingRB.x;

        this.setContainerSize(new Vector2(newX, newY));

        float x = 0f;
        float y = newY;
        newY = -paddingLT.y;
        // x grows by cell width plus spacing and returns to 0 every cols cells, when y drops by
        // one row pitch from the full height; with cols 3 and 100x100 cells spaced 10, index 4 is
        // at (110, 470 - 110 = 360).
        for (int i = 0; i < cellsCount; ++i)
        {
            if (i != 0 && i % cols == 0)
            {
                x = 0f;
                y = y - cellsSize.y - spacing.y;
            }

            positions.Add(new Vector2(x, y));
            x += cellsSize.x + spacing.x;
        }
    }

    public void setContainerSize(Vector2 size)
    {
        var containerSize = GetComponent<RectTransform>().rect.size;

        // Width never shrinks below the current rect width; height is set exactly; both are
        // truncated to int.
        var sizeX = Mathf.Max((int) containerSize.x, (int) size.x);
        var sizeY = (int) size.y;
        transform.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeX, sizeY);
    }

    protected ScrollGridCell dequeueCell()
    {
        ScrollGridCell cell = null;
        
        if (cellsFreed.Count == 0)
        {
            return null;
        }
        else
        {
            // The most recently freed cell is reused first.
            cell = cellsFreed[cellsFreed.Count - 1];
            cellsFreed.Remove(cell);
        }

        return cell;
    }

    protected int cellBeginRowFromOffset(Vector2 offset)
    {
        float realOffsetY = offset.y + transform.GetComponent<RectTransform>().rect.height;
        // The rect height added and subtracted cancels, leaving offset.y minus top padding; offset
        // 230, padding 20 and row pitch 110 give 210/110 = row 1.
        float fromRowY = realOffsetY - this.GetComponent<RectTransform>().rect.height - this.paddingLT.y;
        int row = (int) (fromRowY / (this.cellsSize.y + this.spacing.y));
        row = Mathf.Max(row, 0);
        // Clamped to the range 0 to _rows - 1.
        row = Mathf.Min(this._rows - 1, row);
        return row;
	}

    protected int cellEndRowFromOffset(Vector2 offset)
    {
		// Uses the parent's height as the visible span: 230 + 300 - 20 = 510, and 510/110 = 4,
		// clamped to 3 when there are 4 rows.
		float realOffsetY = offset.y + this.transform.parent.GetComponent<RectTransform>().rect.height - this.paddingLT.y;
		int row = (int) (realOffsetY / (this.cellsSize.y + this.spacing.y)) ;
		row = Mathf.Max (row, 0);
        row = Mathf.Min(this._rows - 1, row);
		return row;
	}

    protected int cellFirstIndexFromRow(int row)
    {
        return this.cols * row;
    }

    public Vector2 cellPositionFromIndex(int idx)
    {
        // INVALID_INDEX or an out-of-range index falls back to position 0, so positions must not
        // be empty.
        if (idx == INVALID_INDEX || idx >= positions.Count)
        {
            return (this.positions[0] + new Vector2(paddingLT.x, -paddingLT.y));
        }
        else
        {
            return (this.positions[idx] + new Vector2(paddingLT.x, -paddingLT.y));
        }
    }

    /// <summary>
    /// Inserts before the first cell with a larger idx, keeping the order: used [3,4,7] plus 5
    /// gives [3,4,5,7].
    /// </summary>
    protected void insertSortableCell(ScrollGridCell cell, int idx)
    {
        if (this.cellsUsed.Count == 0)
        {
            this.cellsUsed.Add(cell);
        }
        else
        {
            for (int index = 0; index < this.cellsUsed.Count; ++index)
            {
                int tmpIdx = this.cellsUsed[index].idx;
                if (tmpIdx > idx)
                {
                    this.cellsUsed.Insert(index, cell);
                    return;
                }
            }

            this.cellsUsed.Add(cell);
        }
    }

    public ScrollGridCell cellAtIndex(int idx)
    {
        // The indices lookup rejects absent indices before the linear scan.
        if (!this.indices.ContainsKey(idx))
        {
            return null;
        }

        for (int i = 0; i < this.cellsUsed.Count; ++i)
        {
            if (this.cellsUsed[i].idx == idx)
            {
                return this.cellsUsed[i];
            }
        }

        return null;
    }

    public virtual void updateCellAtIndex(int idx, int row)
    {
        // The handler is called for every new cell and receives a recycled cell or null when the
        // free list is empty.
        var cell = onDataSourceAdapterHandler(dequeueCell(), idx);
        if(cell == null)
        {
            Debug.LogError("cell can not be NULL");
        }

        cell.idx = idx;
        cell.row = row;

        var rtSize = cell.node.GetComponent<RectTransform>();
        // The pivot is bottom-left when scrolling horizontally and top-left otherwise;
        // anchoredPosition places that corner.
        if (scrollRect.horizontal)
        {
            rtSize.pivot = new Vector2(0.0f, 0.0f);
        }
        else
        {
            rtSize.pivot = new Vector2(0.0f, 1.0f);
        }
        rtSize.sizeDelta = cellsSize;

        // Passing false makes the recycled node take its layout in the content's local space.
        cell.node.transform.SetParent(this.transform, false);
        RectTransform rt = cell.node.transform as RectTransform;

        rt.localScale = UnityEngine.Vector3.one;
        rt.anchoredPosition = cellPositionFromIndex(idx);
        cell.node.SetActive(true);

        this.insertSortableCell(cell, idx);
        // Dictionary.Add throws on a repeated index; updateCellGrids skips shown indices before
        // calling here.
        this.indices.Add(idx, 1);
    }

#region GridMgr Helper
    public bool hasIndex(int idx)
    {
        return indices.ContainsKey(idx) ? true : false;
    }

    /// <summary>
    /// 强行更新已使用的cell（一般是为了清除发光效果）
    /// </summary>
    public void forceUpdateUsecell()
    {
        foreach (ScrollGridCell item in cellsUsed)
        {
            // The handler's return value is ignored here, so it must update the cell it is passed.
            onDataSourceAdapterHandler(item, item.idx);
        }
    }
 #endregion
}
