/*
 * Guides one move on the board. It fixes the move logic's target cell and facing cell, then pulses
 * the highlighted cell's alpha while following MoveLogic's state: path built, then Move, then
 * SelectDirection, then RotateToDirection. OnPrepare hides the card-use cancel button, gives fixed
 * input to the speed-up button's first child (or to this object), shows message 0 and enters
 * HighlightTargetCell. OnProcess steps the private State on each call and switches between
 * messages 1 and 2. The tutorial ends when the move logic is gone or reaches RotateToDirection,
 * and OnEnd restores the cancel button and clears the input handler.
 */
using UnityEngine;
using System;

public class MoveTutorial : AbstractTutorial
{
	public float highlightSpeed = 5;
	public Cell fixedCell;
	public Cell fixedDirectionCell;
	public Material highlightMaterial;
	public Material highlightSelectedMaterial;
	public Material highlighDirectionMaterial;
	/// <summary>
	/// Phase of the sine pulse. It is shared by every highlighted cell and never reset, so the
	/// pulse continues across state changes.
	/// </summary>
	private float _timer;

	private State _state;


	private enum State
	{
		None,
		HighlightTargetCell,
		WaitConfirmTarget,
		WaitMoveEnd,
		HighlightTargetDirection
	}

	/// <summary>
	/// Cloning each material lets UpdateCellHighlight change the colour's alpha without altering
	/// the asset used by other renderers.
	/// </summary>
	private void Awake()
	{
		if(highlightMaterial != null)
			highlightMaterial = (Material)Instantiate(highlightMaterial);

        if(highlightSelectedMaterial != null)
			highlightSelectedMaterial = (Material)Instantiate(highlightSelectedMaterial);

        if(highlighDirectionMaterial != null)
			highlighDirectionMaterial = (Material)Instantiate(highlighDirectionMaterial);
	}

	#region AbstractTutorial implementation
	protected override bool NeedStartTutorial()
	{
		// Without both cells the move cannot be fixed, so the tutorial ends itself instead of
		// waiting.
		if (fixedCell == null || fixedDirectionCell == null)
		{
			End();
			return false;
		}

		this.checkNoGameActions = false;
		return base.NeedStartTutorial() && GetMoveLogic() != null;
	}
	protected override void OnPrepare()
	{
		if (_gameUI.currentUseCardCancel != null)
			_gameUI.currentUseCardCancel.SetActive(false);

		// Обработка основных сообщений однозначно переходит к туториалу
		UICamera.fixedInputHandler = GetGameSpeedUpButton() ?? this.gameObject;
		
		if (fixedCell != null)
		{
			MoveLogic moveLogic = GetMoveLogic();
			moveLogic.SetFixedMoveCellAndDirection(fixedCell, fixedDirectionCell);
		}

		ShowMessage(0);
		_state = State.HighlightTargetCell;
	}
	protected override void OnProcess()
	{
		MoveLogic moveLogic = GetMoveLogic();
		switch (_state)
		{
			case State.HighlightTargetCell:
				// A built path means the player chose the fixed cell. Message 1 then asks for
				// confirmation, and the cell pulses with the selected material.
				if (moveLogic.IsPathBuilded())
				{
					_state = State.WaitConfirmTarget;
					ShowMessage(1);
				}
				UpdateCellHighlight(fixedCell, highlightMaterial, "_TintColor");
				break;
			case State.WaitConfirmTarget:
				if (moveLogic.GetCurrentState() == MoveLogic.State.Move)
				{
					_state = State.WaitMoveEnd;
					HideMessage(1);
				}
				UpdateCellHighlight(fixedCell, highlightSelectedMaterial, "_TintColor");
				break;
			case State.WaitMoveEnd:
				if (moveLogic.GetCurrentState() == MoveLogic.State.SelectDirection)
				{
					_state = State.HighlightTargetDirection;

					DirectionSelectLogic directionSelectLogic = moveLogic.GetDirectionSelectLogic();
					Cell[] dirCells = directionSelectLogic.GetDirections();
					if (fixedDirectionCell != null)
						fixedDirectionCell = Array.Find(dirCells, cell => cell.i == fixedDirectionCell.i && cell.j == fixedDirectionCell.j);
					ShowMessage(2);
				}
				break;
			case State.HighlightTargetDirection:
				if (moveLogic.GetCurrentState() == MoveLogic.State.RotateToDirection)
				{
					// Clearing the direction cell stops further highlighting. State.None has no
					// case, so OnProcess does nothing more while NeedEndTutorial sees the same
					// RotateToDirection state.
					fixedDirectionCell = null;
					_state = State.None;
				}
				UpdateCellHighlight(fixedDirectionCell, highlighDirectionMaterial, "_Color");

				break;
		}
	}

	protected override bool NeedEndTutorial()
	{
		MoveLogic moveLogic = GetMoveLogic();
		return moveLogic == null || moveLogic.GetCurrentState() == MoveLogic.State.RotateToDirection;
	}
	protected override void OnEnd()
	{
		if (_gameUI.currentUseCardCancel != null)
			_gameUI.currentUseCardCancel.SetActive(true);

		UICamera.fixedInputHandler = null;
	}
	#endregion


	private void UpdateCellHighlight(Cell cell, Material material, string colorProperty)
	{
		if (cell == null || material == null)
			return;

		Renderer cellRenderer = cell.renderer;
		if (cellRenderer == null)
			return;

		if (cellRenderer.sharedMaterial == null || !cellRenderer.sharedMaterial.name.Equals(material))
			cellRenderer.sharedMaterial = material;

		// Example: with highlightSpeed 5 at 60 frames per second, _timer grows by about 0.083 per
		// frame. The absolute sine repeats every π of _timer, so one 0-to-1-to-0 pulse takes about
		// 0.63 seconds.
		_timer += Time.deltaTime * highlightSpeed;
		float alpha = Mathf.Sin(_timer);
		alpha = Mathf.Abs(alpha);

		// Only the alpha changes; the RGB of the cloned material's colour property is kept.
		Color color = cellRenderer.sharedMaterial.GetColor(colorProperty);
		Color newColor = color;
		newColor.a = alpha;
		cellRenderer.sharedMaterial.SetColor(colorProperty, newColor);
	}
	private GameObject GetGameSpeedUpButton()
	{
		if (_gameUI == null)
			return null;
		// Fixed input goes to the first child of the speed-up button, so that child must exist
		// whenever _gameUI is set.
		return _gameUI.gameSpeedButton.transform.GetChild(0).gameObject;
	}
}
