/*
 * Holds four unsigned 32-bit values, A through D, as one value.
 */
using UnityEngine;
using System.Diagnostics;
using System.Security.Cryptography;

using Debug = UnityEngine.Debug;

internal struct ABCDStruct
{
	public uint A;
	public uint B;
	public uint C;
	public uint D;
}
