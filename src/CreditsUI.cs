/*
 * Scrolls a credits label upward, lets the user drag it with the mouse, and closes on Escape or
 * once the text has scrolled past the screen. StartMovie records the mouse and text positions at
 * the start of a drag. EndMovie runs the pause coroutine, which halts auto-scrolling for
 * waitAfterMovieng seconds. Close hides this object, shows settings, and resets the position and
 * drag state.
 */
using System.Collections;
using UnityEngine;

public class CreditsUI : MonoBehaviour 
{
	[Range(0.5f, 10.0f)]
	public float scrollSpeed;

	public UILabel text;

	[Tooltip("Задержка после перемещения (сек.)")]
	public float waitAfterMovieng;

	public GameObject settings;

	/// <summary>
	/// Set on the first Update that gets past the freeze check, together with screenSize.
	/// </summary>
	private Transform textTransform;

	private Vector2 screenSize;

	private bool isMoving = false;
	private float startPositionMouseY = 0;
	private float startPositionTextTransformY = 0;

	private bool frozen = false;

	public void Close()
	{
		UIUtils.SetActive(this.gameObject, false);
		UIUtils.SetActive(settings);

		textTransform.localPosition = Vector3.zero;

		this.isMoving = false;
		this.startPositionMouseY = 0;
		this.startPositionTextTransformY = 0;

		StopCoroutine("pause");
		this.frozen = false;
		this.isMoving = false;
	}

	public void StartMovie()
	{
		this.isMoving = true;
		this.startPositionMouseY = Input.mousePosition.y;
		this.startPositionTextTransformY = textTransform.localPosition.y;

		// A frozen flag left set here does no harm, because Update ignores it while a drag is
		// under way.
		StopCoroutine("pause");
	}

	public void EndMovie()
	{
		this.isMoving = false;
		StartCoroutine("pause");
	}

	IEnumerator pause()
	{
		this.frozen = true;
		yield return new WaitForSeconds(this.waitAfterMovieng);
		this.frozen = false;
	}

	public void Update()
	{
		if (Input.GetKey(KeyCode.Escape))
		{
			this.Close();
			return;
		}

		if (frozen && !this.isMoving)
		{
			return;
		}

		if (this.textTransform == null)
		{
			this.textTransform = text.transform;
			this.screenSize = UIUtils.GetScreenSize();
		}

		if (this.isMoving)
		{
			// The text follows the mouse's vertical movement: with a start y of 200 and the mouse
			// moving from 300 to 350, the text goes to 250. Results at or below 0 are skipped.
			float position = (Input.mousePosition.y - this.startPositionMouseY) + this.startPositionTextTransformY;
			if (position > 0)
			{
				this.textTransform.localPosition = new Vector3(0, position);
			}
		}
		else
		{
			// Adds scrollSpeed each frame, so the scrolling speed depends on the frame rate.
			this.textTransform.localPosition = this.textTransform.localPosition + new Vector3(0, this.scrollSpeed);
		}

		// Closes once the text has risen more than its own height plus the screen height.
		if (this.textTransform.localPosition.y > text.height + this.screenSize.y)
		{
			this.Close();
		}
	}
}
