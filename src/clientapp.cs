/*
 * Adds nothing to KBEMain; all behaviour comes from the base class.
 */
using UnityEngine;

public class clientapp : KBEMain
{


}
