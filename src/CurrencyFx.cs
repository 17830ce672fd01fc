/*
 * Plays currency reward effects. It spawns copies of a prefab that fly out in an upward cone and
 * fade, plus a rising label showing the amount. The static Show methods go through the one
 * instance registered in OnEnable and cleared in OnDisable. Calls made while no instance is
 * enabled, or with an amount of zero or less, do nothing. The optional callback fires once, when
 * the last copy finishes.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class CurrencyFx : MonoBehaviour
{
	public GameObject goldFx;
	public AudioSource goldSound;
	public GameObject expFx;
	public AudioSource expSound;
	public GameObject sapphireFx;
	public AudioSource sapphiresSound;
	
	public TMP_Text fxLabel;
	public float fxLabelMoveDist;
	public float fxLabelMoveTime;

	public float showDistance;
	public float showDuration;
	public int maxObjects;
	public float delayPerShot;
	public float fadeDuration;
	public float coneAngle;

	private void OnEnable()
	{
		thiz = this;
	}

	private void OnDisable()
	{
		thiz = null;
	}

	private void PlayFx(GameObject fx, Vector3 pos, int amount, Action callbackOnComplete = null, Transform parent = null)
	{
        if(parent == null)
        {
            parent = transform;
        }

        // Caps the number of copies: amount 250 with maxObjects 20 gives 20 copies, but the label
        // still shows 250.
        int objectsCount = Mathf.Min(amount, maxObjects);
		for(int i = 1; i <= objectsCount; i++)
		{
			var fxObject = Instantiate(fx, parent);
			fxObject.transform.position = pos;
			fxObject.SetActive (false);

			var tween = DOTween.Sequence();
			// The cone is centred on straight up (90 degrees); coneAngle 60 gives 60 to 120
			// degrees. Since cos² + sin² is 1, normalizing (cos, sin, 1) gives z ≈ 0.707. Only x
			// and y are then scaled by distance, so the end point also moves about 0.707 in z.
			float minAngle = 90 - coneAngle / 2;
			float maxAngle = 90 + coneAngle / 2;
			float angleDegrees = UnityEngine.Random.Range(minAngle, maxAngle);
			float angleRadian = angleDegrees * Mathf.Deg2Rad;
			var dir = new Vector3(Mathf.Cos(angleRadian), Mathf.Sin(angleRadian), 1);
			dir.Normalize();

			// Flight distance is random, between half of showDistance and the full showDistance.
			var dist = UnityEngine.Random.Range(showDistance * 0.5f, showDistance);
			dir.x *= dist;
			dir.y *= dist;
			var endPos = pos + dir;
			// i starts at 1, so even the first copy waits delayPerShot before it appears.
			var delay = i * delayPerShot;
			tween.SetDelay(delay);
			tween.OnStart(()=>
			{
				fxObject.SetActive (true);
				fxObject.GetComponent<Animator>().Play("FX", -1, UnityEngine.Random.value);
			});
			tween.Append(fxObject.transform.DOMove(endPos, showDuration).SetEase(Ease.OutCubic));
			var spriteRenderer = fxObject.GetComponent<SpriteRenderer> ();
			// The fade starts halfway through the move and runs alongside it.
			tween.Join(spriteRenderer.DOFade(0, fadeDuration).SetDelay(showDuration / 2));
			// Only the last copy invokes the callback. It has the largest delay and the same
			// timings, so it finishes last and the callback marks the end of the whole burst.
			if(i < objectsCount)
			{
				tween.OnComplete(()=>
				{
					Destroy(fxObject);
				});
			}
			else
			{
				tween.OnComplete(()=>
				{
					Destroy(fxObject);
					if (callbackOnComplete != null)
						callbackOnComplete();
				});
			}
		}

		// One label per call, whatever the number of copies.
		var label = Instantiate(fxLabel, pos, Quaternion.identity, parent);
		label.text = amount.ToString();
		label.gameObject.SetActive (true);
		label.transform.position = pos;
		label.transform.DOMoveY(pos.y + fxLabelMoveDist, fxLabelMoveTime).OnComplete(() => 
		{
			Destroy(label.gameObject);
		});
	}

	/// <summary>
	/// Only gold accepts a parent; the other effects are placed under this component's transform.
	/// </summary>
	public static void ShowGoldFx(Vector3 pos, int amount, Action callback = null, Transform parent = null)
	{
		if (thiz != null && amount > 0)
		{
			thiz.goldSound.Play();
			thiz.PlayFx (thiz.goldFx, pos, amount, callback, parent);
		}
	}

	public static void ShowExpFx(Vector3 pos, int amount, Action callback = null)
	{
		if (thiz != null && amount > 0)
		{
			thiz.expSound.Play();
			thiz.PlayFx(thiz.expFx, pos, amount, callback);
        }
	}

	public static void ShowSapphiresFx(Vector3 pos, int amount, Action callback = null)
	{
		if (thiz != null && amount > 0)
		{
			thiz.sapphiresSound.Play();
			thiz.PlayFx(thiz.sapphireFx, pos, amount, callback);
        }
	}

	/// <summary>
	/// Set only by OnEnable and OnDisable. With several instances, the most recently enabled one is
	/// used, and disabling any of them clears it.
	/// </summary>
	private static CurrencyFx thiz;
}
