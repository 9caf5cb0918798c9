/*
 * Acts as one letter wheel of the gift box lock. Given the right letter, it builds a small ring of
 * candidate letters, starts on one chosen at random, and lets Next and Prev cycle through them,
 * showing each letter as a numbered sprite. OnWrongCode replays the color and shake tweens as
 * error feedback.
 */
using UnityEngine;

public class GiftBoxButton : MonoBehaviour
{
	[SerializeField] private UISprite icon;
	[SerializeField] private TweenColor wrongColorAnimation;
	[SerializeField] private TweenPosition wrongShakeAnimation;
	
	[SerializeField] private float wrongShakeRadius = 20;
	[SerializeField] private int codesCount = 5;
	[SerializeField] private int overflowCodeStep = 3;
	
	private int _currentCode;
	private int[] _codes;
	
	private int _dictionaryLength = 26; 	// english!
	
	private void Start() 
	{
		// small initial offset for shake animation
		wrongShakeAnimation.from = transform.localPosition;
		wrongShakeAnimation.to = transform.localPosition + new Vector3(wrongShakeRadius, 0, 0);
	}
	
	public char GetCharCode()
	{
		return (char)('A' + _codes[_currentCode]);
	}
	
	public void SetRightCode(char rightCode)
	{
		_codes = new int[codesCount];
		// Index 0 always holds the right letter as an offset from 'A', and GetCharCode turns the
		// current offset back into a letter.
		_codes[0] = rightCode - 'A';
		// With step 3 and five codes, 'C' gives 2, 5, 8, 11, 14, while 'Z' gives 25, 2, 5, 8, 11
		// as the modulo wraps past 26.
		for (int i = 1; i < codesCount; i++)
		{
			// 3 as step for prevent adjacent codes, need some way to prevent over segments
			_codes[i] = (_codes[0] + i * overflowCodeStep) % _dictionaryLength;
		}
		
		_currentCode = GameUtils.RandomRange(0, _codes.Length);		// select random start
		
		UpdateIcon();
	}
	
	public void OnWrongCode()
	{
		wrongColorAnimation.ResetToBeginning();
		wrongColorAnimation.PlayForward();
		
		wrongShakeAnimation.ResetToBeginning();
		wrongShakeAnimation.PlayForward();
	}
	
	private void UpdateIcon()
	{
		// + 1 because sprites start with 1
		icon.spriteName = string.Format("{0:D2}", _codes[_currentCode] + 1);
	}
	
	private void Toggle(int delta)
	{
		_currentCode += delta;
		_currentCode %= codesCount;
		// The C# remainder keeps the sign of the dividend, so Prev from index 0 gives -1 % 5 = -1,
		// which this line turns into 4.
		if (_currentCode < 0) _currentCode += codesCount;
		
		UpdateIcon();
	}
	
	public void Next()
	{
		Toggle(1);
	}
	
	public void Prev()
	{
		Toggle(-1);
	}
}
