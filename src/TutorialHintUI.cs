/*
 * Shows a tutorial hint bubble beside a target, with an arrow pointing at it, and blocks screen
 * input while enabled. Show activates the object and sets the text and height. It then shows one
 * arrow, moves the pivot to that arrow's tip and anchors to the matching edge, and places the
 * bubble away from the target. UnlockScreen releases the lock at most once per enable; OnDisable
 * calls it, so hiding the hint always unlocks.
 */
using DG.Tweening;
using Spine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialHintUI : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of TutorialHintArrow; AdjustAnchorsAndPivot activates only the
    /// arrow whose index matches.
    /// </summary>
    public GameObject[] arrows;
    public TMP_Text label;
    public float minHeight;

    private RectTransform rt;
    /// <summary>
    /// Guards against calling LockScreen(false) twice when UnlockScreen runs before OnDisable.
    /// </summary>
    private bool isScreenUnlocked;
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        UIManagerBase.LockScreen(true);
        isScreenUnlocked = false;
    }

    private void OnDisable()
    {
        UnlockScreen();
    }

    private void AdjustAnchorsAndPivot(TutorialHintArrow arrow)
    {
        for (int i = 0; i < arrows.Length; i++)
        {
            arrows[i].gameObject.SetActive(i == (int)arrow);
        }

        if (arrow == TutorialHintArrow.None)
        {
            rt.anchorMin = rt.anchorMax = rt.pivot = 0.5f * Vector2.one;
            return;
        }

        // With the pivot at zero, the arrow's localPosition is measured from the bottom-left
        // corner. Dividing by the size then gives a normalized pivot, e.g. arrow at (150, 150) in
        // a 300×150 rect gives pivot (0.5, 1), the arrow tip.
        rt.pivot = Vector2.zero;
        Vector2 p = arrows[(int)arrow].transform.localPosition;
        Vector2 pivot = new Vector2(p.x / this.rt.sizeDelta.x, p.y / this.rt.sizeDelta.y);
        rt.pivot = pivot;
        
        // Paired values such as TopLeft and LeftTop share the same corner anchor.
        switch (arrow)
        {
            case TutorialHintArrow.TopLeft:
            case TutorialHintArrow.LeftTop:
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                break;
            case TutorialHintArrow.TopCenter:
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
                break;
            case TutorialHintArrow.TopRight:
            case TutorialHintArrow.RightTop:
                rt.anchorMin = rt.anchorMax = Vector2.one;
                break;
            case TutorialHintArrow.RightCenter:
                rt.anchorMin = rt.anchorMax = new Vector2(1f, 0.5f);
                break;
            case TutorialHintArrow.RightBot:
            case TutorialHintArrow.BotRight:
                rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
                break;
            case TutorialHintArrow.BotCenter:
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
                break;
            case TutorialHintArrow.BotLeft:
            case TutorialHintArrow.LeftBot:
                rt.anchorMin = rt.anchorMax = Vector2.zero;
                break;
            case TutorialHintArrow.LeftCenter:
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 0.5f);
                break;
        }
    }

    private void SetText(TutorialStep step)
    {
        label.text = I2.Loc.ScriptLocalization.Get("tutorial/" + step.ToString());
        label.ForceMeshUpdate();
        // TMP margin y is the top margin and w the bottom, so the height covers the text plus both
        // vertical margins, e.g. 80 + 10 + 10 = 100, raised to minHeight if smaller.
        float h = label.renderedHeight + label.margin.y + label.margin.w;
        h = Mathf.Max(h, minHeight);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
    }

    private void SetPosition(TutorialStepBase tutor, TutorialStepObject stepObj)
    {
        Vector3 pos = tutor.GetTargetPosition(stepObj);
        Vector3 offset = tutor.GetHintOffset(stepObj);
        
        // The offset moves the bubble away from the target on the side its arrow faces: a
        // right-side arrow puts the bubble to the left, a bottom arrow puts it above. None leaves
        // pos unchanged.
        switch (stepObj.arrowType)
        {
            case TutorialHintArrow.RightTop:
            case TutorialHintArrow.RightCenter:
            case TutorialHintArrow.RightBot:
                pos.x = pos.x - offset.x;
                break;

            case TutorialHintArrow.BotRight:
            case TutorialHintArrow.BotCenter:
            case TutorialHintArrow.BotLeft:
                pos.y = pos.y + offset.y;
                break;

            case TutorialHintArrow.LeftBot:
            case TutorialHintArrow.LeftCenter:
            case TutorialHintArrow.LeftTop:
                pos.x = pos.x + offset.x;
                break;

            case TutorialHintArrow.TopLeft:
            case TutorialHintArrow.TopCenter:
            case TutorialHintArrow.TopRight:
                pos.y = pos.y - offset.y;
                break;
        }

        // Because the pivot sits on the arrow tip, the tip lands at the offset target position.
        transform.position = pos;
    }

    public void Show(TutorialStepBase tutor, TutorialStepObject stepObj)
    {
        gameObject.SetActive(true);
        // Text sets the height first, so the pivot and the position use the new size.
        SetText(stepObj.tutorialStep);
        AdjustAnchorsAndPivot(stepObj.arrowType);
        SetPosition(tutor, stepObj);
        // The hint starts fully transparent; nothing here raises alpha again.
        canvasGroup.alpha = 0f;
    }

    public void UnlockScreen()
    {
        if (!isScreenUnlocked)
        {
            isScreenUnlocked = true;
            UIManagerBase.LockScreen(false);
        }
    }
}
