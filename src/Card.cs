/*
 * Plain data for a card: its name, id, action type (move, attack or end), damage, range and move
 * points.
 */
using System;

public class Card
{
	public string name;
	public int id;
	public Type type = Type.Move;
	public int damage = 10;
	public int range = 4;
	public int movePoints = 3;

	public Card()
	{
		name = "Default";
	}

	public enum Type
	{
		None = -1,
		Move = 0,
		Attack = 1,
		End = 2
	}
}
