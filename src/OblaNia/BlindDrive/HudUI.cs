/*
 * Refreshes a driving HUD each frame from the current game: points, distance shown as whole
 * kilometres plus zero-padded metres, and a row of life icons. Subscribing to app load and unload
 * events attaches and detaches a story-manager checkpoint handler that fires the dashboard
 * animator's trigger.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
	public class HudUI : MonoBehaviour
	{
		/*
		 * VARIABLES
		 */

		public Animator DashboardAnimator;
		public TMPro.TextMeshProUGUI PointsValue;
		public string PointsFormat;

		public TMPro.TextMeshProUGUI DistanceValue;
		public string DistanceFormat;

		public RectTransform LifeContainer;
		public Sprite LifeFull;
		public Sprite LifeEmpty;
		private Image[] _images;

		private StringBuilder _sbPoints;
		private StringBuilder _sbDistance;

		/*
		 * UNITY FUNCTIONS
		 */

		private void Start()
		{
			App.current.OnGameLoaded += App_OnGameLoaded;
			App.current.OnGameUnloading += App_OnGameUnloading;

			// Icons are fetched once, in hierarchy order, which the life loop relies on.
			_images = LifeContainer.GetComponentsInChildren<Image>();

			_sbPoints = new StringBuilder(PointsFormat.Length + 5);
			_sbDistance = new StringBuilder(DistanceFormat.Length + 5);
		}

		private void App_OnGameLoaded()
		{
			Game.current.StoryManager.OnCheckpoint += StoryManager_OnCheckpoint;
		}

		private void StoryManager_OnCheckpoint()
		{
			DashboardAnimator.SetTrigger("checkpoint");
		}

		private void App_OnGameUnloading()
		{
			Game.current.StoryManager.OnCheckpoint -= StoryManager_OnCheckpoint;
		}

		private void Update()
		{
			if (Game.current == null)
				return;

			// Builders are cleared and reused every frame rather than reallocated.
			_sbPoints.Length = 0;
			_sbPoints.AppendFormat(PointsFormat, Game.current.Points.ToString());
			PointsValue.text = _sbPoints.ToString();

			int km = Mathf.FloorToInt(Game.current.Distance);
			// Metres round from the fractional part, so a Distance of 2.9996 gives km 2 and m
			// 1000, which the check below carries to 3 km and 000 m.
			int m = Mathf.RoundToInt((Game.current.Distance - km) * 1000f);
			if (m == 1000)
			{
				m = 0;
				km++;
			}
			_sbDistance.Length = 0;
			_sbDistance.AppendFormat(DistanceFormat, km.ToString(), m.ToString("000"));
			DistanceValue.text = _sbDistance.ToString();

			for (int i = 0; i < _images.Length; i++)
			{
				Image im = _images[i];
				// Remaining lives fill the last icons: with 5 icons and 3 lives left, indices 0
				// and 1 show empty and indices 2 to 4 show full.
				im.sprite = (_images.Length - i) > (Game.current.MaxHits - Game.current.Hits) ? LifeEmpty : LifeFull;
			}
		}
	}
}
