/*
 * Panel with no members of its own; all of its behaviour comes from BasePanel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CastlePanel : BasePanel
{
    
}
