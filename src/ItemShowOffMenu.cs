using UnityEngine;
using DG.Tweening;
using System;
using UniRx;
using UniRx.Triggers;

public class ItemShowOffMenu : Menu<ItemShowOffMenu> 
{
	private Camera cam;

	protected override void Awake()
	{
		base.Awake();

		cam = Camera.main;
	}

	public void ShowItem(ShowSetup showSetup)
	{
		GameObject item = showSetup.itemGO;

		var originalLocalScale = item.transform.localScale;
		item.transform.localScale = Vector3.zero;
		item.transform.DOScale(originalLocalScale, .5f);

		// Set before parenting with worldPositionStays false, so (0, 0, 3) becomes a local offset
		// three units in front of the camera.
		item.transform.position = new Vector3(0, 0, 3);
		//Parent to the camera that finalPos is local to
		item.transform.SetParent(showSetup.targetCamera.transform, false);

		//Spin shit
		item.transform.UpdateAsObservable().Subscribe(_ =>{

			// Spins at 50 degrees per second; the subscription ends when the item is destroyed.
			item.transform.eulerAngles += Vector3.up * (Time.deltaTime * 50);

		}).AddTo(item);

		// Ends after two seconds or at the first escape, click release or finished touch,
		// whichever comes first; First keeps only one.
		Observable.Timer(TimeSpan.FromSeconds(2))
			.Merge(Observable.EveryUpdate()
			.Where(_ =>
			{
				if (Input.GetKeyUp(KeyCode.Escape))
					return true;
				if (Input.GetMouseButtonUp(0))
					return true;
				if (Input.touchCount > 0)
				{
					var firstTouch = Input.GetTouch(0);
					if (firstTouch.phase == TouchPhase.Ended)
						return true;
				}
				return false;
			}))
			.First()
			.Subscribe(_ => 
			{
				// Flies to finalPos, which is local to the camera, while shrinking, then destroys
				// the item when asked (a copy always) and closes.
				DOTween.Sequence ()
					.Append(item.transform.DOLocalMove(showSetup.finalPos, .5f))
					.Join(item.transform.DOScale(0, .6f))
					.OnComplete(() => 
					{
						if (showSetup.destroyItemOnEnd)
							Destroy(item);
						Close();
					});
			});
	}

	/// <summary>
	/// Starts a setup chain; nothing opens until Run is called.
	/// </summary>
	public static ShowSetup Show()
	{
		return ShowSetup.Create();
	}

	public static void Show(ShowSetup showSetup)
	{
		Open();
		instance.ShowItem(showSetup);
	}

	public static IObservable<Unit> ShowAsObservable(ShowSetup showSetup)
	{
		return Observable.Create<Unit>(observer =>
		{
			ItemShowOffMenu.Show(showSetup);
			
			// Completes when the menu manager reports this menu closed.
			return MenuManager.instance.OnMenuClosedAsObservable()
					.First(menu => menu is ItemShowOffMenu)
					.AsUnitObservable()
					.Subscribe(observer);
		});
	}

	/// <summary>
	/// Left empty so back cannot cut the show short.
	/// </summary>
	public override void OnBackPressed()
	{
	}

}

public class ShowSetup
{
	public GameObject itemGO { get; private set; }
	public Vector3 finalPos { get; private set; }
	public bool destroyItemOnEnd { get; private set; }
	public Camera targetCamera { get; private set; }

	public ShowSetup()
	{
		targetCamera = Camera.main;	
	}

	public static ShowSetup Create()
	{
		return new ShowSetup();
	}

	public ShowSetup SetItem(GameObject item, bool isPrefab = true)
	{
		if (isPrefab)
		{
			// With isPrefab true, the default, a copy is made and the passed object is left as is;
			// the copy is destroyed at the end of the show.
			itemGO = UnityEngine.Object.Instantiate(item);
			destroyItemOnEnd = true;
		}
		else
		{
			itemGO = item;
		}
		return this;
	}

	public ShowSetup SetPrefab(GameObject itemPrefab)
	{
		return SetItem(itemPrefab);
	}

	public ShowSetup SetFinalUIPos(Vector3 pos, Camera targetCamera = null)
	{
		if (targetCamera == null)
			targetCamera = Camera.main;
		
		this.targetCamera = targetCamera;
		// Adding forward puts the point one unit in front of the camera.
		var p = targetCamera.ScreenToWorldPoint(pos + Vector3.forward);
		//part of the camera transform, so convert it localy
		finalPos = targetCamera.transform.InverseTransformPoint(p);
		return this;
	}

	public ShowSetup DestroyOnEnd(bool destroy = true)
	{
		destroyItemOnEnd = destroy;
		return this;
	}

	public void Run()
	{
		ItemShowOffMenu.Show(this);
	}

	public IObservable<Unit> RunAsObservable()
	{
		return ItemShowOffMenu.ShowAsObservable(this);
	}
}
