/*
 * Scroll list cell that also carries a public row number.
 */
using UnityEngine;

public class ScrollGridCell:ScrollListCell
{
    public int row;
}
