/*
 * Draws a segmented bar as a row of child copies of a prefab that are built once in Start and
 * shown or hidden every frame. Start tints each copy with the host Image colour and then hides
 * that Image, so only the segments are visible. Update lights the first N segments, where N is
 * barsActive when it is set and a share of NumberOfBars taken from barPercent otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]

public class Bar : MonoBehaviour {

	public GameObject barPrefab;

	public float barPercent = 1;

	/// <summary>
	/// Keeping -1 means the count is derived from barPercent; any other value is used as the count
	/// directly.
	/// </summary>
	public int barsActive = -1;
	public int NumberOfBars = 20;
	public float BarOffsets = 10;
	public Vector2 scale = new Vector2(1,1);

	RectTransform rectTransform;
	Image image;
	List<GameObject> healthBars = new List<GameObject>();

	float BarLength;

	// Use this for initialization
	void Start () {

		rectTransform = GetComponent<RectTransform>();

		BarLength = rectTransform.sizeDelta.x;
		Color barImageColor = GetComponent<Image>().color;

		for(int i = 0; i < NumberOfBars; ++i)
		{
			GameObject healthIndicator =
				(GameObject)Instantiate(barPrefab,
				                        new Vector3(i * BarOffsets,0,0),
				                        Quaternion.identity);

			healthIndicator.transform.SetParent(transform, false);
			healthIndicator.transform.localScale = new Vector2(healthIndicator.transform.localScale.x * scale.x, healthIndicator.transform.localScale.y * scale.y);
			healthIndicator.SetActive(false);

			healthIndicator.GetComponent<Image>().color = barImageColor;
			healthBars.Add(healthIndicator);
		}

		

		
		GetComponent<Image>().enabled = false;
	}

	void OnDestroy () { }
	// Update is called once per frame
	void Update () {

		int barsActive_ = barsActive;

		if(barsActive == -1)
		{
			// For example, barPercent 0.43 with 20 bars gives RoundToInt(8.6) = 9 lit segments.
			barsActive_ = Mathf.RoundToInt(barPercent * NumberOfBars);
		}

		for(int i = 0; i < healthBars.Count; ++i)
		{
			if(i >= barsActive_)
			{
                healthBars[i].SetActive(false);
			}
			else
			{
				healthBars[i].SetActive(true);
			}
		}
	}
}
