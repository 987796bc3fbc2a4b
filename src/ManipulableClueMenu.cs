/*
 * Lets the player rotate a clue object by dragging with touch or mouse. The menu attaches itself
 * to the main camera, puts the clue under a pivot, and spins the pivot once input stops.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class ManipulableClueMenu : Menu<ManipulableClueMenu>
{
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Transform pivot;
	private Transform clueObject;

	private float idleTime = 0;

	private void Start()
	{
		transform.SetParent (Camera.main.transform);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		closeButton.onClick.AddListener(Hide);

		// Reads clueObject, which Show assigns after Open, so this depends on Start running after
		// that assignment.
		SetCluePosition(clueObject);
	}

	private void Update()
	{
		if (Input.touchCount > 0)
		{
			Touch t = Input.GetTouch(0);
			if (t.phase == TouchPhase.Moved)
			{
				Vector3 rotate_vector = new Vector3(t.deltaPosition.y, -t.deltaPosition.x);
				pivot.Rotate(rotate_vector, Space.Self);
			}

			idleTime = 0;
		}
		else if (Input.GetMouseButton(0))
		{
			Vector3 mouseDelta = new Vector3(Input.GetAxis("Mouse Y"), -Input.GetAxis("Mouse X"));
			pivot.Rotate(mouseDelta * 10, Space.Self);
			idleTime = 0;
		}

		// idleTime grows every frame and any input resets it, so after 3.5 s untouched the pivot
		// turns one degree per frame about its local up axis.
		if ((idleTime += Time.deltaTime) >= 3.5f)
		{
			pivot.Rotate(-Vector3.up, Space.Self);
		}
	}
	
	private void SetCluePosition(Transform clueObject)
	{
		clueObject.SetParent(pivot);
		clueObject.localPosition = Vector3.zero;
	}

	public static void Show(Transform clueObject)
	{
		Open();
		instance.clueObject = clueObject;
	}

	public static void Hide()
	{
		Close();
	}
}
