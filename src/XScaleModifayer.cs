/*
 * Scales the object so its bounds width becomes XMaxSize percent of the screen width, once in
 * Awake and, unless calulateStartOnly is set, again on every FixedUpdate.
 */
using UnityEngine;

public class XScaleModifayer : MonoBehaviour {
	public bool scaleDownOnly = false;
	public bool calulateStartOnly = false;
	public float XMaxSize = 10;

	// Use this for initialization
	void Awake () {
		Calculate ();
	}

	void FixedUpdate () 
	{
		if(!calulateStartOnly)
		{
			Calculate ();
		}
	}

	public void Calculate()
	{
		Rect r = PreviewScreenUtil.getObjectBounds (gameObject);

		float scalableSize = Screen.width / 100f * XMaxSize;

		if(r.width < scalableSize)
		{
			if(scaleDownOnly)
			{
				return;
			}
		}

		// Example: with Screen.width 800 and XMaxSize 10, the target is 80, so bounds width 40
		// gives prop 2 and doubles the scale.
		float prop = scalableSize  / r.width;

		gameObject.transform.localScale *= prop;

	}
}
