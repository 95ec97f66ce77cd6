/*
 * Exception type that passes its message straight to the base Exception.
 */
using System;

public class OOSException : Exception
{
	public OOSException(string msg) : base(msg)
	{
	}
}
