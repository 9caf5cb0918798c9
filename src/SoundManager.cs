/*
 * Central audio service for one scene: it resolves sound ids through an XML config to clips loaded
 * from Resources, plays music on a small queue of sources with crossfades, and plays positioned
 * effects from a pool of 16 sources. The front of _audioSources is the current music source, and
 * Crossfade rotates the queue so the new track becomes the front. Loop sounds borrow pool sources,
 * keyed by owner instance id, and give them back when stopped. Step and hit sounds are picked from
 * inspector tables by location, terrain box, unit, weapon and armor type. Awake must run before
 * any play call, since it builds the pools and parses the config.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class SoundManager : SingletonOneScene<SoundManager> {

	//------------------------------------------------------------------
	private const float ONE_SHOT_BUFFER_SIZE = 16f;

	//------------------------------------------------------------------
	public enum LocationType {
		Jungle,
		Wasteland,
		Volcanic,
		Ruins,
		Lobby,
	}

	public enum UnitType {
		SpaceMarine,
		Cultist,
		Dreadnought,
		Bloodletter,
		Wolf,
		Necron,
		NecronLight,
		NecronMid,
		NecronHard,
		KeeperOfSecrets,
	}

	public enum ArmorType {
		Metal,
		MetalAndFlesh,
		Flesh,
		NecronMetall,
	}

	public enum TerrainType {
		GroundWet,
		GroundDry,
		Stone,
		Metal,
		Puddles,
	}

	public enum WeaponType {
		Gun, //рука  
		Melee,  //пила
		Energy, //молния красная
		Hammer, //кувалда
		Caliver,   //самоходка
		None = -1    // invalid for steps
	}

	//------------------------------------------------------------------
	[System.Serializable]
	public class AmbientMusic {
		public LocationType type;
		public string soundId;
	}

	[System.Serializable]
	public class DefaultStepSound {
		public LocationType type;
		public TerrainType terrainType;
	}

	[System.Serializable]
	public class StepSound {
		public UnitType type;
		public string[] soundsId;
	}

	[System.Serializable]
	public class TerrainStepSound {
		public TerrainType type;
		// UnitType
		public StepSound[] stepSounds;
	}

	[System.Serializable]
	public class HitSound {
		public ArmorType type;
		public string[] soundsId;
	}

	[System.Serializable]
	public class WeaponHitSound {
		public WeaponType type;
		// ArmorType
		public HitSound[] sounds;
	}
	
	//------------------------------------------------------------------
	public TextAsset m_SoundConfig;
    /// <summary>
    /// Parsed from m_SoundConfig in Awake; GetAudioClip looks up child elements of the root "sound"
    /// element and reads their path attribute.
    /// </summary>
    private XmlDocument m_SoundConfigXML = null;

	public bool mute;

	public LocationType locationType;
	public float crossfadeDuration;
	public AmbientMusic[] ambientMusic;

	public string[] battleThemesId;
	public string[] bossThemesId;
	public string victoryThemeId;
	public string defeatThemeId;
	
	public DefaultStepSound[] defaultStepSounds;
	public TerrainStepSound[] stepSounds;

	public WeaponHitSound[] weaponHitSounds;

	public GameObject settingAudioSource;

	//------------------------------------------------------------------
	public float slowMotionPitch = 0.01f;
	public int battleThemeFullVolumePlayCount = 2;
	public float battleThemeFadeDuration = 1f;
	public float maxBattleThemeVolume = 0.6f;
	public float minBattleThemeVolume = 0.3f;
	public float volumeRolloffMinDistance = 5f;
	
	//------------------------------------------------------------------
	private Queue<AudioSource> _audioSources = new Queue<AudioSource>();	// bgm
	/// <summary>
	/// A ring of effect sources: each one-shot takes the front and re-enqueues it at the back, so a
	/// 17th play in a row reuses the oldest source even if it is still sounding. Loop sounds take
	/// sources out of this queue until they are stopped.
	/// </summary>
	private Queue<AudioSource> _oneShotSources = new Queue<AudioSource>();
	/// <summary>
	/// Keyed by the owner's GetInstanceID, so each owner may hold several looping sources, at most
	/// one per clip name.
	/// </summary>
	private Dictionary<int, List<AudioSource>> _loopSources = new Dictionary<int, List<AudioSource>>();

	private SmoothValue _smoothVolumeChange = null;
	private SmoothValue _smoothPitchChange = null;

	private bool _bossThemeActivated = false;

	private List<TerrainStepSoundBox> _stepSoundBoxes = new List<TerrainStepSoundBox>();

	private bool _soundMuted = false;
	private bool _musicMuted = false;

	//------------------------------------------------------------------
	private void Awake() {
		AudioSource[] audioSources = GetComponents<AudioSource>();
		foreach (var source in audioSources) {
			_audioSources.Enqueue(source);
		}

		// Crossfade needs two music sources, so any missing ones are added; for example, with one
		// AudioSource already on the object, one more is added.
		if (_audioSources.Count < 2) {
			int missing = 2 - _audioSources.Count;
			for (int i = 0; i < missing; i++) {
				_audioSources.Enqueue(gameObject.AddComponent<AudioSource>());
			}
		}
		
		for (int i = 0; i < ONE_SHOT_BUFFER_SIZE; i++) {
			GameObject cur;
			AudioSource curSource;

			// When a template prefab is set, each pooled source is a copy of it, so its audio
			// settings carry over to every effect source.
			if (settingAudioSource != null) {
				cur = (GameObject)Instantiate(settingAudioSource);
				if (cur != null) {
					curSource = cur.GetComponent<AudioSource>();
					if (curSource == null) {
						curSource = cur.AddComponent<AudioSource>();
					}
				}
				else {
					curSource = cur.AddComponent<AudioSource>();
				}
			}
			else {
				cur = new GameObject();
				curSource = cur.AddComponent<AudioSource>();
			}

			cur.transform.parent = this.transform;
			// Every pooled source gets the same rolloff start distance and is parented under the
			// manager.
			curSource.minDistance = volumeRolloffMinDistance;
			_oneShotSources.Enqueue(curSource);
		}

		// This fader drives only the front music source, through OnSmoothVolumeChange, and its
		// duration is fixed here; the pitch fader gets its duration on each SlowMotion call.
		_smoothVolumeChange = gameObject.AddComponent<SmoothValue>();
		_smoothVolumeChange.Init(OnSmoothVolumeChange);
		_smoothVolumeChange.duration = battleThemeFadeDuration;

		_smoothPitchChange = gameObject.AddComponent<SmoothValue>();
		_smoothPitchChange.Init(OnSmoothPitchChange);


		m_SoundConfigXML = new XmlDocument();
		// With a null resolver, no external DTDs or entities are fetched while the config is
		// parsed.
		m_SoundConfigXML.XmlResolver = null;
		m_SoundConfigXML.LoadXml(m_SoundConfig.text);
	}

	//------------------------------------------------------------------
	private void Start() {
		// Settings are applied first, so the mute flags are already set when the ambient track
		// starts.
		UpdateSoundAndMusicSettings();
		PlayAmbient();
	}

	//------------------------------------------------------------------
	private AudioClip GetAudioClip(string _name)
	{
		// A null or empty id returns null without logging; only ids that are missing from the
		// config or from Resources log errors.
		if(m_SoundConfigXML == null || _name == null || _name.Length == 0)
			return null;
		
		// The id is joined into an XPath, so it must be a valid element name; for example, the id
		// "shot" selects a "shot" element directly under the root "sound" element.
		XmlNode node = m_SoundConfigXML.SelectSingleNode("sound/" + _name);
		if(node != null)
		{
			XmlAttribute path = node.Attributes["path"];
			if(path != null)
			{
				// The path attribute is a Resources-relative asset path, and it is loaded
				// synchronously on every request.
				AudioClip resClip = Resources.Load<AudioClip>(path.Value);
				if(resClip == null)
				{
					Debug.LogError("Audio clip '" + _name + "', not found in Resources!");
				}
				return resClip;
			}
		}
		Debug.LogError("Audio clip '" + _name + "', not found in config!");
		return null;
	}

	//------------------------------------------------------------------
	public void UpdateSoundAndMusicSettings(bool tempMute = false) {
		// Effects
		bool isMuted = tempMute ? (tempMute) : SettingsUI.IsSoundMuted();

		// Volumes are only touched when the mute state changes, so repeated calls with the same
		// state do nothing. When tempMute is true, both groups are forced muted whatever the
		// settings say.
		if (_soundMuted != isMuted) {
			_soundMuted = isMuted;

			// Effects are either fully on or silent; one-shot plays set their own volume again
			// anyway when not muted.
			float volume = (_soundMuted ? 0f : 1f);

			foreach (AudioSource source in _oneShotSources) {
				source.volume = volume;
			}
			
			foreach (KeyValuePair<int, List<AudioSource>> pair in _loopSources) {
				foreach (AudioSource source in pair.Value) {
					source.volume = volume;
				}
			}
		}

		// Music
		isMuted = tempMute ? (tempMute) : SettingsUI.IsMusicMuted();
		// Music is handled the same way, but unmuting restores each source to the volume level for
		// its track.
		if (_musicMuted != isMuted) {

			_musicMuted = isMuted;

			foreach (AudioSource source in _audioSources) {
				if (_musicMuted) {
					source.volume = 0;
				}
				else if (source.clip != null && 
					(
						Array.Exists(battleThemesId, clip => clip == source.clip.name) ||
						Array.Exists(bossThemesId, clip => clip == source.clip.name)
					)) {
					// Battle and boss tracks come back at the reduced volume rather than full, so
					// unmuting does not jump above the faded level. The check compares clip names
					// with theme ids.
					source.volume = minBattleThemeVolume;
				}
				else {
					source.volume = 1;
				}
			}
		}
	}

	//------------------------------------------------------------------
	public void PlayFxSoundAtPosition(string _name, Vector3 _pos, float _volume = 1f, float _pitch = 1f)
	{
		// A missing clip becomes null here, and the private overload then quietly skips playing.
		PlayOneShotSoundAtPosition(GetAudioClip(_name), _pos, _volume, _pitch);
	}

	//------------------------------------------------------------------
	public void PlayAmbient() {
		// Picks the first ambient entry for the current location; if that track is already on a
		// music source nothing happens, otherwise it crossfades in, looping at full volume.
		string soundId = Array.Find(ambientMusic, obj => obj.type == locationType).soundId;
		if (IsPlaying(soundId)) {
			return;
		}

		PlayAudio(soundId, crossfadeDuration, 1f, true);
	}

	//------------------------------------------------------------------
	public void PlayBattleTheme() {
		// The boss flag chooses which list to draw from, and any track of that list already
		// playing stops the call.
		string[] clips = _bossThemeActivated ? bossThemesId : battleThemesId;
		if (IsPlayingOneOf(clips)) {
			return;
		}

		float duration = crossfadeDuration;
		// Coming out of the defeat theme, the battle theme cuts in at once instead of crossfading.
		if (IsPlaying(defeatThemeId)) {
			duration = 0f;
		}
		
		// Integer Random.Range excludes the upper bound, so the index runs from 0 to Length-1.
		int index = UnityEngine.Random.Range(0, clips.Length);
		var clip = clips[index];
		AudioClip audio = PlayAudio(clip, duration, maxBattleThemeVolume, true);
		if (audio != null) {
			// After the clip has played the set number of times at full volume, for example a 60 s
			// clip with a count of 2 gives 120 s, the volume fades down to the minimum.
			StartCoroutine(BattleThemeVolumeFade(audio.length * battleThemeFullVolumePlayCount, minBattleThemeVolume));
		}
	}
	
	//------------------------------------------------------------------
	public void PlayVictoryTheme() {
		if (IsPlaying(victoryThemeId)) {
			return;
		}

		// Victory and defeat themes play once, with no crossfade and no loop.
		PlayAudio(victoryThemeId, 0f, 1f, false);
	}
	
	//------------------------------------------------------------------
	public void PlayDefeatTheme() {
		if (IsPlaying(defeatThemeId)) {
			return;
		}
		
		PlayAudio(defeatThemeId, 0f, 1f, false);
	}

	/// <summary>
	/// Shared by every caller of getRandom, so a repeat is avoided only against the last pick from
	/// any list, whether step or hit.
	/// </summary>
	string lastRnd = null;
	private string getRandom(string[] strArray) {
		int sCount = UnityEngine.Random.Range(0, strArray.Length);
		string res = strArray[sCount];
		// A repeat is swapped for a neighbour: with 3 ids, a repeated index 2 becomes 1 and a
		// repeated index 0 becomes 1. A single-element array always repeats.
		if (lastRnd == res) {
			if (strArray.Length > 1) {
				if (sCount == strArray.Length - 1)
					sCount -= 1;
				else
					sCount += 1;
				res = strArray[sCount];
			}
		}
		lastRnd = res;
		return res;
	}

	//------------------------------------------------------------------
	public void PlayStepSound(UnitType unitType, Vector3 position)
	{
		// The location sets the default terrain, and the first registered box that contains the
		// position overrides it.
		var defaultType = Array.Find(defaultStepSounds, obj => obj.type == locationType).terrainType;

		var box = _stepSoundBoxes.Find(obj => obj.Contains(position));
		if (box != null) {
			defaultType = box.terrainType;
		}

		// The lookup runs from terrain to unit type to a list of ids; each missing level logs a
		// warning and plays nothing.
		var terrainSounds = Array.Find(stepSounds, obj => obj.type == defaultType);
		if (terrainSounds == null) {
			Debug.LogWarning("Can't find step sound scheme for " + defaultType);
			return;
		}

		var sounds = Array.Find(terrainSounds.stepSounds, obj => obj.type == unitType);
		if (sounds == null) {
			Debug.LogWarning("Can't find step sound scheme for " + defaultType + " unit " + unitType);
			return;
		}

		string _id = getRandom(sounds.soundsId);
		AudioClip clip = GetAudioClip(_id);
		if (clip == null) {
			Debug.LogWarning("Null step sound for " + defaultType + " unit " + unitType);
			return;
		}

		PlayOneShotSoundAtPosition(clip, position);
	}

	//------------------------------------------------------------------
	public void RegisterStepSoundBox(TerrainStepSoundBox box) {
		// Null and already-registered boxes are skipped, so each box is checked only once per
		// step.
		if (box == null || _stepSoundBoxes.Contains(box)) {
			return;
		}

		_stepSoundBoxes.Add(box);
	}

	//------------------------------------------------------------------
	public void PlayHitSound(Unit unit, WeaponType weaponType) {
		if (unit == null) {
			return;
		}

		var weaponSounds = Array.Find(weaponHitSounds, obj => obj.type == weaponType);
		if (weaponSounds == null) {
			Debug.LogWarning("Can't find hit sound scheme for : " + weaponType);
			return;
		}

		// Units without a UnitSounds component make no hit sound and log nothing.
		var unitSounds = unit.GetComponent<UnitSounds>();
		if (unitSounds == null) {
			return;
		}

		var armorSounds = Array.Find(weaponSounds.sounds, obj => obj.type == unitSounds.armorType);
		if (armorSounds == null) {
			Debug.LogWarning("Can't find hit sound scheme for : " + weaponType + " unit armor: " + unitSounds.armorType);
			return;
		}

		string _id = getRandom(armorSounds.soundsId);
		AudioClip clip = GetAudioClip(_id);
		PlayOneShotSoundAtPosition(clip, unit.GetTransform().position);
	}

	//------------------------------------------------------------------
	public void PlayGUISound(string _name, float volume = 1f, float pitch = 1f) {
        // GUI sounds play at the camera position, so they reach the listener with little distance
        // falloff. If no camera is found, nothing plays.
        Camera camera = Camera.main;
        if (!camera)
        {
            // try to find a camera in scene if tagged camera is not found
            camera = FindObjectOfType(typeof(Camera)) as Camera;
        }
        if (camera != null && camera.transform != null)
        {
			PlayFxSoundAtPosition(_name, camera.transform.position, volume, pitch);
        }
	}

	//------------------------------------------------------------------
	public void PlayOneShotSoundAtPosition(string _name, Vector3 position) {
		AudioClip audioClip = GetAudioClip(_name);
		if (audioClip != null) {
			PlayOneShotSoundAtPosition(audioClip, position);
		}
	}
	
	//------------------------------------------------------------------
	private void PlayOneShotSoundAtPosition(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f) {
		// While effects are muted, nothing plays and the pool is not rotated.
		if (clip == null || _soundMuted) {
			return;
		}

		AudioSource source = _oneShotSources.Dequeue();
		source.gameObject.transform.position = position;
		source.volume = volume;
		source.pitch = pitch;
		source.clip = clip;
		source.loop = false;
		source.Play();

		// The source goes straight back to the end of the queue, so it is only reused after the
		// other 15 have been taken.
		_oneShotSources.Enqueue(source);
	}

	//------------------------------------------------------------------
	public void StopOneShotSound(string clipId) {
		// Only the first pooled source whose clip name matches is stopped, even if several are
		// playing that clip.
		foreach (var item in _oneShotSources) {
			if (item.clip && item.clip.name == clipId) {
				item.Stop();
				break;
			}
		}
	}

	public void PlayLoopSoundAtPosition(GameObject owner, string _clipName, Vector3 position) {
		if (owner == null || _clipName == null) {
			return;
		}

		List<AudioSource> sources = null;

		// If the owner already loops this clip, the call does nothing; otherwise a list is created
		// for a new owner before the clip is loaded.
		if (_loopSources.TryGetValue(owner.GetInstanceID(), out sources)) {
			var s = _loopSources[owner.GetInstanceID()].Find(obj => obj.clip.name == _clipName);
			if (s != null) {
				// already has such
				return;
			}
		}
		else {
			sources = new List<AudioSource>();
			_loopSources[owner.GetInstanceID()] = sources;
		}

		AudioClip clip = GetAudioClip(_clipName);
		// The source leaves the pool for as long as the loop runs, so the one-shot ring shrinks by
		// one for each active loop.
		if (clip != null && _oneShotSources.Count > 0) {
			AudioSource source = _oneShotSources.Dequeue();
			source.gameObject.transform.position = position;
			source.clip = clip;
			source.loop = true;
			source.Play();

			sources.Add(source);
		}
	}

	//------------------------------------------------------------------
	public void StopLoopSound(GameObject owner, string _clipName) {
		if (owner == null || _clipName == null) {
			return;
		}

		List<AudioSource> sources = null;

		if (!_loopSources.TryGetValue(owner.GetInstanceID(), out sources)) {
			return;
		}

		var s = _loopSources[owner.GetInstanceID()].Find(obj => obj.clip.name == _clipName);
		if (s == null) {
			return;
		}

		// The source is cleared and handed back to the pool, and the owner's entry is dropped once
		// its last loop stops.
		s.Stop();
		s.clip = null;
		s.loop = false;
		sources.Remove(s);
		if (sources.Count == 0) {
			_loopSources.Remove(owner.GetInstanceID());
		}

		_oneShotSources.Enqueue(s);
	}

	//------------------------------------------------------------------
	public void StopAllLoopSounds(GameObject owner) {
		if (owner == null) {
			return;
		}

		List<AudioSource> sources = null;

		if (!_loopSources.TryGetValue(owner.GetInstanceID(), out sources)) {
			return;
		}

		// Every loop of the owner goes back to the pool; the list is cleared and its dictionary
		// entry removed.
		foreach (var source in sources) {
			source.Stop();
			source.clip = null;
			source.loop = false;
			_oneShotSources.Enqueue(source);
		}
		sources.Clear();

		_loopSources.Remove(owner.GetInstanceID());
	}

	//------------------------------------------------------------------
	public void SlowMotion(float duration, bool fadeIn) {
		// Reset cancels any pitch fade already running, so the new one starts from the current
		// music pitch and moves to the slow-motion pitch or back to 1.
		_smoothPitchChange.Reset();
		_smoothPitchChange.duration = duration;
		_smoothPitchChange.SetStartValue(_audioSources.Peek().pitch);
		_smoothPitchChange.SetTargetValue(fadeIn ? slowMotionPitch : 1f);
	}

	//------------------------------------------------------------------
	// force boss theme activation. Useful for boss spawners :)
	public void SetBossThemeActive(bool active) {
		// Changing the flag while a normal battle theme plays switches straight to the other list.
		// Turning it off while a boss theme plays does not switch back, because only battle theme
		// ids are checked.
		_bossThemeActivated = active;

		if (IsPlayingBattleTheme()) {
			PlayBattleTheme();
		}
	}
	
	//------------------------------------------------------------------
	public bool IsPlayingBattleTheme() {
		return IsPlayingOneOf(battleThemesId);
	}
	
	//------------------------------------------------------------------
	public bool IsPlayingBossTheme() {
		return IsPlayingOneOf(bossThemesId);
	}

	//------------------------------------------------------------------
	private AudioClip PlayAudio(string audioId, float crossfade = 0f, float volume = 1f, bool loop = true) {
		// The public mute field blocks every music call; the clip is returned so callers can read
		// its length, or null on failure.
		if (mute) {
			return null;
		}

		AudioClip audio = GetAudioClip(audioId);
		if (audio == null) {
			Debug.LogError("Audio resource - " + audioId + ", not found!");
		}
		else {
			PlayAudio(audio, crossfade, volume, loop);
		}

		return audio;
	}
	
	//------------------------------------------------------------------
	private void PlayAudio(AudioClip audio, float crossfade = 0f, float volume = 1f, bool loop = true) {
		if (mute) {
			return;
		}

		AudioSource source = _audioSources.Peek();
		// With no track playing, or with a zero crossfade, the front source simply swaps its clip.
		if (source.isPlaying == false || crossfade == 0f) {
			source.volume = _musicMuted ? 0f : volume;
			PlayAudio(source, audio, loop);
		}
		else {
			// stop any previous fading
			StopAllCoroutines();
			StartCoroutine(Crossfade(audio, crossfade, volume, loop));
		}
	}

	//------------------------------------------------------------------
	private void PlayAudio(AudioSource source, AudioClip audio, bool loop = true) {
		if (mute) {
			return;
		}

		// The previous clip is unloaded from memory before the new one is assigned.
		if (source.clip != null) {
			// Unload clip from resources
			AudioClip clip = source.clip;
			source.clip = null;
			Resources.UnloadAsset(clip);
		}

		source.clip = audio;
		source.loop = loop;
		source.Play();
	}

	//------------------------------------------------------------------
	private IEnumerator Crossfade(AudioClip audio, float duration, float volume = 1f, bool loop = true) {
		if (audio == null) {
			throw new System.ArgumentNullException();
		}

		// The old front moves to the back and the next source becomes the front; with two sources
		// they just swap roles.
		AudioSource currentAudioSource = _audioSources.Dequeue();
		_audioSources.Enqueue(currentAudioSource);
		AudioSource newAudioSource = _audioSources.Peek();
		newAudioSource.volume = 0f;

		PlayAudio(newAudioSource, audio, loop);

		// The rates are per second. For example, an old track at 0.6 over 2 s drops by 0.3 a
		// second, and a new target of 1 rises by 0.5 a second.
		float amountPerDeltaCurrentTrack = currentAudioSource.volume / duration;
		float amountPerDelta = volume / duration;

		float time = 0f;
		// Read once: if music is muted, the loop is skipped, the old track stops at once and the
		// new one stays at volume 0.
		bool musicMuted = SettingsUI.IsMusicMuted();
		while (time < duration && !musicMuted) {
			float deltaTime = RealTime.deltaTime;
			time += deltaTime;
			currentAudioSource.volume -= deltaTime * amountPerDeltaCurrentTrack;
			currentAudioSource.volume = Mathf.Clamp01(currentAudioSource.volume);
			newAudioSource.volume += deltaTime * amountPerDelta;
			newAudioSource.volume = Mathf.Clamp(newAudioSource.volume, 0f, volume);

			yield return null;
		}

		// Once it has stopped, FixedUpdate unloads the old track's clip.
		currentAudioSource.Stop();
	}

	//------------------------------------------------------------------
	private IEnumerator BattleThemeVolumeFade(float playTimeDelay, float targetVolume) {
		// The fade is only scheduled if a battle theme is playing when the coroutine starts.
		if (IsPlayingOneOf(battleThemesId)) {
			float time = 0f;
			while ((time += RealTime.deltaTime) < playTimeDelay) {
				yield return null;
			}

			// Last is the previous track's source, so the fade waits until no crossfade is still
			// playing it out.
			if (_audioSources.Last().isPlaying == false) {
				AudioSource source = _audioSources.Peek();
				_smoothVolumeChange.Reset();
				_smoothVolumeChange.SetStartValue(source.volume);
				_smoothVolumeChange.SetTargetValue(targetVolume);
			}
		}
	}

	//------------------------------------------------------------------
	private bool IsPlayingOneOf(AudioClip[] clips) {
		if (clips == null || clips.Length == 0) {
			return false;
		}

		foreach (var source in _audioSources) {
			// This overload compares clip references; the string overload below compares clip
			// names with ids.
			if (source.isPlaying && Array.Exists(clips, clip => clip == source.clip)) {
				return true;
			}
		}

		return false;
	}

	//------------------------------------------------------------------
	private bool IsPlayingOneOf(string[] clips) {
		if (clips == null || clips.Length == 0) {
			return false;
		}
		
		foreach (var source in _audioSources) {
			// Name matching assumes the loaded asset's name equals its config id.
			if (source.isPlaying && Array.Exists(clips, clip => clip == source.clip.name)) {
				return true;
			}
		}
		
		return false;
	}

	//------------------------------------------------------------------
	private bool IsPlaying(AudioClip clip) {
		if (clip == null) {
			return false;
		}

		foreach (var source in _audioSources) {
			if (clip == source.clip && source.isPlaying) {
				return true;
			}
		}
		
		return false;
	}

	//------------------------------------------------------------------
	private bool IsPlaying(string clipId) {
		if (clipId == null) {
			return false;
		}

		foreach (var source in _audioSources) {
			if (source != null && source.clip != null && clipId == source.clip.name && source.isPlaying) {
				return true;
			}
		}
		
		return false;
	}

	//------------------------------------------------------------------
	private void OnSmoothVolumeChange(float val) {
		// The volume fade leaves music silent while the settings mute it.
		if (SettingsUI.IsMusicMuted()) {
			return;
		}

		AudioSource source = _audioSources.Peek();
		source.volume = val;
	}

	//------------------------------------------------------------------
	private void OnSmoothPitchChange(float val) {
		// The pitch is applied to every music and pooled effect source, but not to sources on loan
		// to loop owners.
		foreach (var source in _audioSources) {
			source.pitch = val;
		}

		foreach (var source in _oneShotSources) {
			source.pitch = val;
		}
	}

	//------------------------------------------------------------------
	private static bool IsListenerMuted() {
		return AudioListener.pause;
	}

	//------------------------------------------------------------------
	void FixedUpdate() {
		// Each physics step unloads the clips of finished sources in both queues; loop sources
		// outside the pool are not checked.
		KillStoppedSounds(_oneShotSources);
		KillStoppedSounds(_audioSources);
	}
	
	//------------------------------------------------------------------
	private void KillStoppedSounds(Queue<AudioSource> sndList) {
		if (sndList == null) {
			return;
		}
		
		foreach (var audioSource in sndList) {
			// Only sources that hold a clip and have stopped are affected, so sounds that are
			// playing keep their clips.
			if (audioSource != null && audioSource.clip != null && audioSource.isPlaying == false) {
				// Unload clip from resources
				AudioClip clip = audioSource.clip;
				audioSource.clip = null;
				Resources.UnloadAsset(clip);
			}
		}
	}
}
