/*
 * Runs tutorial sequences one at a time, once per frame. Init is retried every Update until it
 * succeeds (in the lobby that needs an enabled lobby with an account); it then sets up every
 * sequence from saved progress and drops finished ones. While no sequence is current, each
 * remaining sequence is processed, and the first whose first tutorial is prepared becomes current,
 * is reported to analytics and marks the hardware buttons as in a tutorial. The current sequence
 * is then processed alone until complete, when it is reported, unmarked and removed. The manager
 * also owns the one hint window and highlight that tutorials fetch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SelroVan;

public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// An ordered list of tutorials sharing one saved index. _currentTutorial points at the one
	/// being run, and saved per-phase flags let the sequence resume further along.
	/// </summary>
	[Serializable]
	public class TutorialSequence
	{
		public enum TutorialIndex
		{
			/// <summary>
			/// None turns off all saving; the other values are saved as integers, so their order
			/// must stay stable.
			/// </summary>
			None = -1,
			Effort,
			EquipDefenceAndChain,
			Disassemble,
			ForgePart1,
			ForgePart2,
			Evolve,
			DeckEditor,
            ArmorUpgrade,
			StartMission,
			ThisIsYourDeck,
			TapCardToPutItIntoDeck
		}

		public TutorialIndex index = TutorialIndex.None;
		public List<AbstractTutorial> tutorials = new List<AbstractTutorial>();

		private int _currentTutorial;
		
		public void Init(TutorialManager manager)
		{
			foreach (var tutorial in tutorials)
			{
				tutorial.Init(manager);
			}

			_currentTutorial = 0;
			if (index != TutorialIndex.None)
			{
				bool allPhasesCompleted = true;
				for (int i = 0; i < tutorials.Count; i++)
				{
					// Counts completed phases. For example, flags true, true, false over three
					// tutorials give _currentTutorial 2 and leave the sequence unfinished.
					bool phaseCompleted = Utils.IsTutorialPhaseCompleted((int)index, i);
					allPhasesCompleted &= phaseCompleted;
					if (phaseCompleted)
						_currentTutorial++;
				}
				// When every phase is saved as done, the whole sequence is marked completed.
				if (!Utils.IsTutorialCompleted((int)index) && allPhasesCompleted)
					Utils.SetTutorialCompleted((int)index);

				//for old saves
				if (	ServerRequest.account != null &&
						SingletonOneScene<GameLogic>.IsExists() &&
						!Utils.IsTutorialCompleted((int)index) &&
						tutorials.Count > 0 &&
						tutorials[0].lastMissionId != -1 &&
						Utils.FindLastMission(ServerRequest.account) != tutorials[0].lastMissionId)
					Utils.SetTutorialCompleted((int)index);

				//disable tutorial on load game (exept first mission) for old saves
				if (Utils.IsTutorialCompleted((int)index))
					_currentTutorial = tutorials.Count;
				else if (SingletonOneScene<GameLogic>.IsExists() && !SingletonOneScene<GameLogic>.Instance().IsGameFromSave())
				{
					// A new game, not loaded from a save, clears every phase flag of an unfinished
					// sequence, so it restarts from its first tutorial.
					for (int i = 0; i < tutorials.Count; i++)
					{
						Utils.SetTutorialPhaseCompleted((int)index, i, false);
					}
					_currentTutorial = 0;
				}
			}
		}
		public void Process()
		{
			if (_currentTutorial >= tutorials.Count)
				return;

			AbstractTutorial tutorial = tutorials[_currentTutorial];
			tutorial.Process();

			// A phase is saved as done once its tutorial is prepared, not when it finishes, so a
			// reload resumes at the next tutorial.
			if (index != TutorialIndex.None && tutorial.isPrepared && !Utils.IsTutorialPhaseCompleted((int)index, _currentTutorial))
				Utils.SetTutorialPhaseCompleted((int)index, _currentTutorial, true);

			if (tutorial.IsComplete())
			{
				_currentTutorial++;
				if (index != TutorialIndex.None && IsComplete())
				{
					Utils.SetTutorialCompleted((int)index);
					Log.Debug("Tutorial saved: " + index);
				}
				// The next tutorial gets its first Process call in the same frame, so the sequence
				// never skips a frame between tutorials.
				if (_currentTutorial < tutorials.Count)
					tutorials[_currentTutorial].Process();
			}
		}
		public bool IsComplete()
		{
			return _currentTutorial >= tutorials.Count;
		}
		public bool IsStarted()
		{
			// A sequence counts as started once its first tutorial is prepared; Update uses this
			// to choose the current sequence.
			return tutorials.Count > 0 && tutorials[0].isPrepared;
		}
	}

	public HintUI hintWindowPrefab;
	public GameObject hintWindowRoot;
	public UIWidget highlightPrefab;

	public List<TutorialSequence> tutorialSequences = new List<TutorialSequence>();

	private TutorialSequence _currentSequence;
	private HintUI _hintWindowInstance;
	private UIWidget _highlightInstance;
	private bool _isInit;
	
	private void Awake()
	{
		// Created once under hintWindowRoot and shared by every tutorial through GetHintWindow and
		// GetHighlight.
		_hintWindowInstance = Utils.InstatiateAndParent(hintWindowPrefab, hintWindowRoot.transform, false);
        _highlightInstance = Utils.InstatiateAndParent(highlightPrefab, hintWindowRoot.transform, false);
	}
	private void Start()
	{
		Init();
	}
	private void Update()
	{
		// Init returns at once after its first success, so calling it every frame only retries
		// while the lobby is not ready.
		Init();
		if (!_isInit)
			return;
		
		if (tutorialSequences.Count == 0)
		{
			// With nothing left to run, disabling the component stops further Update calls.
			enabled = false;
			return;
		}

		if (_currentSequence != null)
		{
			_currentSequence.Process();
			if (_currentSequence.IsComplete())
			{
				// The analytics position is read before Remove, while the sequence is still in the
				// list.
				SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialComplete(_currentSequence.index, tutorialSequences.IndexOf(_currentSequence));

				SingletonCrossScene<HardwareButtonController>.Instance().isTutorial = false;
				tutorialSequences.Remove(_currentSequence);
				_currentSequence = null;
			}
		}
		else
		{
			// Each waiting sequence is processed so it can test its own start condition. The loop
			// stops at the first one that has started, and later ones wait for the next frame.
			foreach (var seq in tutorialSequences)
			{
				seq.Process();
				if (seq.IsStarted())
				{
					_currentSequence = seq;
					SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialStart(_currentSequence.index, tutorialSequences.IndexOf(_currentSequence));

					SingletonCrossScene<HardwareButtonController>.Instance().isTutorial = true;
					break;
				}
			}
		}
	}
	
	// a sequence left unfinished with its scene gives the back button back
	private void OnDestroy()
	{
		if (_currentSequence != null && SingletonCrossScene<HardwareButtonController>.IsExists())
			SingletonCrossScene<HardwareButtonController>.Instance().isTutorial = false;
	}
	
	public HintUI GetHintWindow()
	{
		return _hintWindowInstance;
	}
	public UIWidget GetHighlight()
	{
		return _highlightInstance;
	}
	
	public TutorialSequence GetTutorialSequence(AbstractTutorial tutorial)
	{
		// Returns the sequence that lists this exact tutorial instance, or null if there is none.
		return tutorialSequences.Find(sequence => sequence.tutorials.Find(t => t == tutorial) != null);
	}

	private void Init()
	{
		if (_isInit)
			return;
		
		// In the lobby, sequences are not set up until an account exists and the lobby component
		// is enabled.
		if (SingletonOneScene<LobbyUI>.IsExists() && (ServerRequest.account == null || !SingletonOneScene<LobbyUI>.Instance().enabled))
			return;

		foreach (TutorialSequence sequence in tutorialSequences)
		{
			sequence.Init(this);
		}
		// Sequences already finished in saved progress are dropped so Update never selects them.
		tutorialSequences.RemoveAll(o => o.IsComplete());

		_isInit = true;
	}
	
	private bool TutorialContainText(string checkText)
	{
		AbstractTutorial tut = _currentSequence.tutorials.Find(tutor => tutor.messages.Find(m => m.textKey == checkText) != null);
		return tut != null;
	}
}
