/*
 * Runs one store entry's UI through a download cycle: ShowDownloading hides the controls and shows
 * a loading icon, DownloadNeccessaryInfos starts a subclass coroutine, and DownloadFinished then
 * reveals the controls and reward text or shows the no-internet icon.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public abstract class UICurrencyStoreElement : MonoBehaviour {
	public int Index;
	public Text rewardLabel;
	public Text priceLabel;
	public RectTransform purchacingIcon;

	public float purchaseIconStartX = 20;
	public float purchaseIconDeltaX = 10;

	public Text nameLabel;
	public GameObject LoadingIcon;
	public GameObject NoInternetIcon;
	public List<GameObject> ControlObjects;

	protected bool downloading;
	protected string price;
	protected int rewardAmount;

	public void ShowDownloading() {
		gameObject.SetActive(true);
		foreach (var item in ControlObjects) {
			item.SetActive(false);
		}
		NoInternetIcon.SetActive(false);
		LoadingIcon.SetActive(true);
		downloading = true;
	}

	public void DownloadNeccessaryInfos() {
		StartCoroutine(DownloadNeccessaryInfosCoroutine());
	}

	protected abstract System.Collections.IEnumerator DownloadNeccessaryInfosCoroutine();

	protected virtual void DownloadFinished(bool success) {
		LoadingIcon.SetActive(false);
		if(success) {
			foreach (var item in ControlObjects) {
				item.SetActive(true);
			}
			// The text must be set before Reposition, which measures its length.
			rewardLabel.text = rewardAmount.ToString();
			Reposition();
		}
		else {
			NoInternetIcon.SetActive(true);
		}
	}

	protected void Reposition() {
		// Offsets the icon rightward from the label by a start gap plus a per-character step; with
		// defaults 20 and 10, reward "150" gives 20 + 3*10 = 50.
		purchacingIcon.localPosition = rewardLabel.rectTransform.localPosition + new Vector3(1, 0, 0) * (purchaseIconStartX + rewardLabel.text.Length * purchaseIconDeltaX);
	}

	public virtual void ElementWasClicked() {
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
