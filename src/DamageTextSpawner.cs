/*
 * Queues floating combat texts above an object and releases them one at a time, spawnInterval
 * seconds apart. Each label rises and fades over textLifetime, then is destroyed. In manual mode,
 * damage texts for the chosen unit (every unit with -1) stay queued until ManualSpawn releases
 * them, while other texts pass ahead. Each spawn notifies an optional listener, and SetVisible
 * applies to current labels and to later ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageTextSpawner : MonoBehaviour
{
	public interface IListener
	{
		void OnSpawnText();
	}

	public class SpawnText
	{
		public enum IconType
		{
			None,
			Damage,
			Defence,
			Effort,
			ActionPoint,
			Cards,
			Flame,
			Heal
		}

		public readonly IconType type;
		public readonly int value;
		public readonly string text;
		public readonly int userId;
		/// <summary>
		/// Separates numeric texts from plain strings; the string constructor leaves it false, so
		/// GetText returns text unchanged.
		/// </summary>
		public readonly bool hasValue;

		/// <summary>
		/// A userId of -1 means no source unit.
		/// </summary>
		public SpawnText(IconType type, int value) : this(type, value, -1)
		{
		}

		public SpawnText(IconType type, string text)
		{
			this.type = type;
			this.text = text;
			userId = -1;
		}

		public SpawnText(IconType type, int value, int userId)
		{
			this.type = type;
			this.value = value;
			this.userId = userId;
			hasValue = true;
		}

		public bool IsDamage()
		{
			return type == IconType.Damage || type == IconType.Flame;
		}

		public string GetText()
		{
			if (!hasValue)
			{
				return text;
			}
			if (IsDamage())
			{
				// Damage kinds get a leading minus on the stored value, e.g. value 5 shows "-5".
				return "-" + value;
			}
			if (type == IconType.Heal || value > 0)
			{
				// Heal and any positive value get a plus; zero and negatives print as they are,
				// e.g. Defence 3 gives "+3" and Effort -2 gives "-2".
				return "+" + value;
			}
			return value.ToString();
		}
	}

	public UILabel textPrefab;
	public HUDTextColorTemplate colorTemplate;
	public Vector3 offset = new Vector3(0f, 2.5f, 0f);
	public float spawnInterval = 0.4f;
	public float textLifetime = 1.5f;
	public float riseSpeed = 0.8f;

	private class ShownText
	{
		public UILabel label;
		public float time;
	}

	private readonly List<SpawnText> _queue = new List<SpawnText>();
	private readonly List<ShownText> _shown = new List<ShownText>();
	private IListener _listener;
	private bool _visible = true;
	private bool _manualSpawn;
	private int _manualUnitId = -1;
	/// <summary>
	/// Counts down to the next allowed spawn; at zero or below, the next Update may spawn.
	/// </summary>
	private float _timer;

	public void SetListener(IListener listener)
	{
		_listener = listener;
	}

	public void Add(SpawnText text)
	{
		if (text != null)
		{
			_queue.Add(text);
		}
	}

	public void SpawnNormalText(string text)
	{
		Add(new SpawnText(SpawnText.IconType.None, text));
	}

	public void SetVisible(bool visible)
	{
		_visible = visible;
		foreach (ShownText shown in _shown)
		{
			if (shown.label != null)
			{
				shown.label.gameObject.SetActive(visible);
			}
		}
	}

	public void SetManulSpawn(bool manual, int unitId)
	{
		_manualSpawn = manual;
		_manualUnitId = unitId;
	}

	// Shows at once the queued damage this unit dealt (all the queued damage with -1)
	public void ManualSpawn(int unitId)
	{
		for (int i = 0; i < _queue.Count; i++)
		{
			SpawnText text = _queue[i];
			if (text.IsDamage() && (unitId == -1 || text.userId == unitId))
			{
				// Stepping i back after the removal keeps the next item from being skipped.
				_queue.RemoveAt(i--);
				Spawn(text);
			}
		}
	}

	public int GetDamageMessagesCount()
	{
		return _queue.FindAll(text => text.IsDamage()).Count;
	}

	public void Clear()
	{
		_queue.Clear();
	}

	private void Update()
	{
		UpdateShown();

		_timer -= Time.deltaTime;
		if (_timer > 0f)
		{
			return;
		}

		// At most one item leaves per tick; waiting damage texts are skipped rather than blocking,
		// so later texts can go first.
		for (int i = 0; i < _queue.Count; i++)
		{
			SpawnText text = _queue[i];
			if (IsWaitingForManualSpawn(text))
			{
				continue;
			}
			_queue.RemoveAt(i);
			Spawn(text);
			// Reset only when something spawned; otherwise the timer stays at or below zero and
			// the queue is checked again next frame.
			_timer = spawnInterval;
			break;
		}
	}

	private bool IsWaitingForManualSpawn(SpawnText text)
	{
		// The same filter ManualSpawn uses, so these texts stay queued for it.
		return _manualSpawn && text.IsDamage() && (_manualUnitId == -1 || text.userId == _manualUnitId);
	}

	private void Spawn(SpawnText text)
	{
		UILabel label;
		if (textPrefab != null)
		{
			label = (UILabel)Instantiate(textPrefab);
		}
		else
		{
			label = new GameObject("DamageText").AddComponent<UILabel>();
		}

		// Parented here and placed at offset, by default 2.5 units above this object.
		label.transform.parent = transform;
		label.transform.position = transform.position + offset;
		label.text = text.GetText();
		label.color = GetTextColor(text);
		label.gameObject.SetActive(_visible);

		ShownText shown = new ShownText();
		shown.label = label;
		_shown.Add(shown);

		if (_listener != null)
		{
			_listener.OnSpawnText();
		}
	}

	private Color GetTextColor(SpawnText text)
	{
		if (colorTemplate != null && colorTemplate.templates != null)
		{
			foreach (HUDTextColorTemplate.ColorTemplate template in colorTemplate.templates)
			{
				if (template.type == text.type)
				{
					// The first template matching the type wins; a negative numeric value uses
					// negativeTextColor, and no match gives white.
					return text.hasValue && text.value < 0 ? template.negativeTextColor : template.textColor;
				}
			}
		}
		return Color.white;
	}

	private void UpdateShown()
	{
		for (int i = 0; i < _shown.Count; i++)
		{
			ShownText shown = _shown[i];
			shown.time += Time.deltaTime;
			// Labels destroyed elsewhere are dropped from the list as well.
			if (shown.label == null || shown.time >= textLifetime)
			{
				if (shown.label != null)
				{
					Destroy(shown.label.gameObject);
				}
				_shown.RemoveAt(i--);
				continue;
			}

			shown.label.transform.position += Vector3.up * riseSpeed * Time.deltaTime;
			// Alpha falls linearly from 1 to 0; e.g. a lifetime of 1.5 at time 0.75 gives 0.5.
			shown.label.alpha = 1f - shown.time / textLifetime;
		}
	}
}
